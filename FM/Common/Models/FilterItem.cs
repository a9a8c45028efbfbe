/*
 * A filter item holding the fields an item list is filtered and sorted on, plus a check that
 * matches it against a displayed object by ID. CompareMasterID dispatches on the runtime type of
 * its argument to one of three typed overloads and returns false for any other type, including
 * null.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Extensions;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.Models
{
    public class FilterItem : IFilterItem
    {
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public String Title { get; set; }
        public String Status { get; set; }
        public String ResponsibleUser { get; set; }
        public String ResponsibleCompany { get; set; }
        public String Placement { get; set; }
        public String PlacementPrecision { get; set; }
        public String HelpDeskDescription { get; set; }
        public String HelpDeskReporter { get; set; }
        public DateTime SortDate { get; set; }
        public int StatusInt { get; set; }

        public int PriorityMasterID { get; set; }
        public List<int> RelatedBuildingMasterIDs { get; set; }
        public List<int> DisciplineMasterIDs { get; set; }

        public int SectionMasterID { get; set; }
        /// <summary>
        /// Defaults to -1 until a real ID is assigned.
        /// </summary>
        public int MasterID { get; set; } = -1;

        public bool CompareMasterID(object obj)
        {
            if (obj is WorkOrderCompactItem)
                return CompareMasterID(obj as WorkOrderCompactItem);
            else if (obj is SignPosition)
                return CompareMasterID(obj as SignPosition);
            else if (obj is DrawingCalloutItem)
                return CompareMasterID(obj as DrawingCalloutItem);
            else
                return false;
        }

        private bool CompareMasterID(WorkOrderCompactItem item)
        {
            // A work order whose MasterID is -1 matches any filter item; a null work order throws
            // at the second comparison.
            return item?.MasterID == MasterID || item.MasterID == -1;
        }

        private bool CompareMasterID(SignPosition item)
        {
            return item?.MasterID == MasterID;
        }

        private bool CompareMasterID(DrawingCalloutItem item)
        {
            // Callouts are matched by their ID property rather than a MasterID.
            return item?.ID == MasterID;
        }
    }
}
