/*
 * Gives a short summary of a work order or help-desk item for list display. It holds the ID,
 * colour, title, identification and date, plus status and responsible user and company. It also
 * holds placement text, help-desk details, object type and location. Several facts appear twice in
 * different forms, such as WorkOrderDate as text beside SortDate as a DateTime, and Status as text
 * beside StatusInt. Nothing here keeps each pair in step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class WorkOrderCompactItem {
        public int MasterID { get; set; }
        public UInt32 Color { get; set; }
        public string Title { get; set; }
        public string IdentificationField { get; set; }

        [DataMember(IsRequired = false)]
        public string WorkOrderDate { get; set; }

        [DataMember(IsRequired = false)]
        public string Status { get; set; }
        [DataMember(IsRequired = false)]
        public string ResponsibleUser { get; set; }
        [DataMember(IsRequired = false)]
        public string ResponsibleCompany { get; set; }


        public string Placement { get; set; }

        [DataMember(IsRequired = false)]
        public string PlacementPrecision { get; set; }

        [DataMember(IsRequired = false)]
        public string HelpDeskDescription { get; set; }

        [DataMember(IsRequired = false)]
        public string HelpDeskReporter { get; set; }

        public CalbedexFmObjectTypeEnum ObjectType { get; set; }

        /// <summary>
        /// SortDate is not nullable, so when it is absent it reads as DateTime.MinValue and such
        /// items compare as the earliest.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime SortDate { get; set; }

        [DataMember(IsRequired = false)]
        public int StatusInt { get; set; }

        [DataMember(IsRequired = false)]
        public int PriorityMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public List<int> RelatedEstateMasterIDs { get; set; }

        [DataMember(IsRequired = false)]
        public List<int> RelatedBuildingMasterIDs { get; set; }

        /// <summary>
        /// Latitude and Longitude are non-nullable and default to 0, so an item with no position
        /// cannot be told apart by these fields alone from one at 0, 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double Latitude { get; set; }

        [DataMember(IsRequired = false)]
        public double Longitude { get; set; }
    }
}
