/*
 * Describes one filtered result row for any object type: title, status as text and as a number,
 * responsible user and company, placement and its precision, helpdesk text, a sort date, priority,
 * and building, discipline and section IDs.
 */
namespace FM.Service
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class FilterItemRPC
    {
        #region Properties
        public int MasterID { get; set; }
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Status is held twice, as display text and as StatusInt, and the two are set
        /// independently.
        /// </summary>
        public string Status { get; set; }
        public string ResponsibleUser { get; set; }
        public string ResponsibleCompany { get; set; }
        public string Placement { get; set; }
        public string PlacementPrecision { get; set; }
        public string HelpDeskDescription { get; set; }
        public string HelpDeskReporter { get; set; }
        /// <summary>
        /// SortDate is not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime SortDate { get; set; }
        public int StatusInt { get; set; }
        public int PriorityMasterID { get; set; }
        public List<int> RelatedBuildingMasterIDs { get; set; }
        /// <summary>
        /// AdviserDisciplines is a single string, while DisciplineMasterIDs is a list of IDs.
        /// </summary>
        public string AdviserDisciplines { get; set; }
        public List<int> DisciplineMasterIDs { get; set; }
        public int SectionMasterID { get; set; }
        #endregion
    }
}
