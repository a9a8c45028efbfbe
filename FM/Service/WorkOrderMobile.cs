/*
 * Carries a full work order. It holds identity, texts and messages for reporter, external parties
 * and customer, plus related help-desk items and location. It records assignment to service
 * agreement, section, user, company, account and project, along with priority, action, status and
 * type. It also holds dates, photos, layer data, time registration, costs, contacts, placement and
 * several flags. There is no logic: each member is an auto-property, and those marked optional
 * keep their defaults when a payload leaves them out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class WorkOrderMobile {

        [DataMember(IsRequired = false)]
        public string GUID { get; set; }

        public int MasterID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string CompletionMessage { get; set; }

        [DataMember(IsRequired = false)]
        public string MessageToReporter { get; set; }
        [DataMember(IsRequired = false)]
        public string MessageToExternal { get; set; }



        /// <summary>
        /// This list and the other lists have no initialiser, so each is null until assigned and
        /// must be created before anything is added.
        /// </summary>
        public List<Int32> RelatedHelpDeskMasterIDs { get; set; }

        /// <summary>
        /// The related and assigned IDs are plain ints that read as 0 when unset.
        /// AssignedProjectMasterID is the one nullable int, so a missing project reads as null
        /// rather than 0.
        /// </summary>
        public Int32 RelatedBuildingMasterID { get; set; }

        public Int32 RelatedRoomMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public Int32 RelatedBuildingPartMasterID { get; set; }

        /// <summary>
        /// ExpectedCost and ExternalExpectedCost are separate doubles that default to 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double ExpectedCost { get; set; }

        [DataMember(IsRequired = false)]
        public int AssignedServiceAgreementMasterID { get; set; }

        public Int32 AssignedSectionMasterID { get; set; }

        public Int32 AssignedUserMasterID { get; set; }

        public Int32 AssignedCompanyMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public Int32 AssignedCompanyUserMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public Int32 AssignedAccountMasterID { get; set; }


        [DataMember(IsRequired = false)]
        public int? AssignedProjectMasterID { get; set; }


        [DataMember(IsRequired = false)]
        public int PriorityMasterID { get; set; }

        /// <summary>
        /// Action and StartHelpDeskAction share WorkOrderActionEnum but are independent members.
        /// </summary>
        public WorkOrderActionEnum Action { get; set; }
        public WorkOrderStatusEnum Status { get; set; }
        public WorkOrderTypeEnum Type { get; set; }
        /// <summary>
        /// EndDate and ExecutionDate are non-nullable DateTime values, so an unset one reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime EndDate { get; set; }
        public List<MobilePhoto> Photos { get; set; }
        public List<LayerFieldInstanceMobile> WorkOrderLayerData { get; set; }

        /// <summary>
        /// MinutesRegistered and Duration are separate ints, and nothing here derives one from the
        /// other. TimeAccountMasterID and TimeAccountName are likewise set independently.
        /// </summary>
        public int MinutesRegistered { get; set; }

        [DataMember(IsRequired = false)]
        public int TimeAccountMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public string TimeAccountName { get; set; }

        [DataMember(IsRequired = false)]
        public int Duration { get; set; }

        [DataMember(IsRequired = false)]
        public double ExternalExpectedCost { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime ExecutionDate { get; set; }

        /// <summary>
        /// ContactPersons is a list, while MobileContactPerson further down is a single entry of
        /// the same type, and the two are not linked here.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<MobileContactPerson> ContactPersons { get; set; }


        [DataMember(IsRequired = false)]
        public List<HelpdeskObjectInfo> HelpdeskInfos { get; set; }

        [DataMember(IsRequired = false)]
        public WorkOrderActionEnum StartHelpDeskAction { get; set; }


        //Will be true if there is a comment that is internal under this workorder
        [DataMember(IsRequired = false)]
        public bool CommentMarkedInternal { get; set; }

        [DataMember(IsRequired = false)]
        public string MessageToCustomer { get; set; }


        [DataMember(IsRequired = false)]
        public PreventivePlanMobile PreventivePlanMobile { get; set; }

        /// <summary>
        /// PlacementChanged is a plain flag beside MapX, MapY, DrawingMasterID and FloorMasterID,
        /// and nothing here sets it when those values change.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool PlacementChanged { get; set; }

        [DataMember(IsRequired = false)]
        public double MapX { get; set; }

        [DataMember(IsRequired = false)]
        public double MapY { get; set; }

        [DataMember(IsRequired = false)]
        public int DrawingMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public int FloorMasterID { get; set; }

        /// <summary>
        /// Latitude and Longitude are non-nullable and default to 0 when absent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double Latitude { get; set; }

        [DataMember(IsRequired = false)]
        public double Longitude { get; set; }

        [DataMember(IsRequired = false)]
        public int RelatedLotMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public string RelatedBIMElementName { get; set; }

        [DataMember(IsRequired = false)]
        public int RelatedBIMElementID { get; set; }

        /// <summary>
        /// PlacementImages is a reference that stays null when not sent.
        /// </summary>
        [DataMember(IsRequired = false)]
        public PlacementImages PlacementImages { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsEditable { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsWarrantyBased { get; set; }


        [DataMember(IsRequired = false)]
        public bool IsRegulatory { get; set; }

        /// <summary>
        /// Open ended contact person (can be external)
        /// </summary>
        [DataMember(IsRequired = false)]
        public MobileContactPerson MobileContactPerson { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasCostItemRows { get; set; }

        /// <summary>
        /// Accounts is null when absent, so readers must handle null as well as an empty list.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<AccountMobile> Accounts { get; set; }

    }
}
