/*
 * Holds one helpdesk case as edited: position by latitude/longitude or lot, IDs of building, room,
 * building part, section, user and topic with display names, description, rejection and reporter
 * messages, photos, contacts, a deadline day count and an editable flag. Action names the
 * requested operation and is separate from the HDStatus state.
 */
namespace FM.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class HelpDeskMobile
    {
        #region Properties        
        /// <summary>
        /// Position and lot are nullable, so null means not given rather than zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Nullable<double> Latitude { get; set; }
        [DataMember(IsRequired = false)]
        public Nullable<double> Longitude { get; set; } 
        [DataMember(IsRequired = false)]
        public Nullable<int> LotMasterID { get; set; }
        /// <summary>
        /// GUID is an unchecked string and may be absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string GUID { get; set; }
        public string RegisteredBy { get; set; }
        public int MasterID { get; set; }
        [DataMember(IsRequired = false)]
        public HelpDeskStatusEnum HDStatus { get; set; }
        /// <summary>
        /// Action uses the work order action enum, not a helpdesk-specific one.
        /// </summary>
        public WorkOrderActionEnum Action { get; set; }
        public int RelatedBuildingMasterID { get; set; }
        public int RelatedRoomMasterID { get; set; }
        public int RelatedBuildingPartMasterID { get; set; }
        public int AssignedSectionMasterID { get; set; }
        public int AssignedUserMasterID { get; set; }
        /// <summary>
        /// TopicName sits beside TopicMasterId further down; the two are set separately.
        /// </summary>
        public string TopicName { get; set; }
        public string Description { get; set; }
        public string BuildingName { get; set; }
        public string RoomName { get; set; }
        public string BuildingPartName { get; set; }
        /// <summary>
        /// The two rejection texts are kept apart from each other and from the separate message to
        /// the reporter.
        /// </summary>
        public string InternalRejectionText { get; set; }
        public string MessageRejectionText { get; set; }
        public string MessageToReporter { get; set; }
        [DataMember(IsRequired = false)]
        public string PlacementDescription { get; set; }
        [DataMember(IsRequired = false)]
        public int TopicMasterId { get; set; }
        [DataMember(IsRequired = false)]
        public List<MobilePhoto> Photos { get; set; }
        [DataMember(IsRequired = false)]
        public List<MobileContactPerson> ContactPersons { get; set; }
        /// <summary>
        /// A whole number of days; zero is also what an unset value reads as.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int DeadlineDaysAfter { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsEditable { get; set; }
        #endregion
    }
}
