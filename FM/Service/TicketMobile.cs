/*
 * Carries a help-desk ticket between the mobile service and its callers as a flat set of
 * auto-properties with no logic. It groups four kinds of data. The reporter is given by name,
 * email and phone. The location is given by lot, building, room, building part, drawing, floor,
 * map and geographic coordinates and a placement object. The subject is given by topic,
 * description, photos and layer data. The handling is given by status, action, assigned section
 * and user, and messages. Members marked DataMember with IsRequired false may be left out of a
 * payload and then keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service
{
    /// <summary>
    /// Every collection property starts null because none has an initialiser, so code that adds
    /// photos, contact persons or layer data must create the list first.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class TicketMobile
    {
        [DataMember(IsRequired = false)]
        public int ObjectMasterID { get; set; }
        [DataMember(IsRequired = false)]
        public int CalbedexFmObjectType { get; set; }
        [DataMember(IsRequired = false)]
        public string UserEmail { get; set; }
        [DataMember(IsRequired = false)]
        public string UserPhoneNo { get; set; }
        [DataMember(IsRequired = false)]
        public string UserName { get; set; }
        [DataMember(IsRequired = false)]
        public bool IsComplaint { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable, so a missing position stays null rather than 0.
        /// MapX and MapY further down are plain doubles and read as 0 when unset.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double? Latitude { get; set; }
        [DataMember(IsRequired = false)]
        public double? Longitude { get; set; }
        /// <summary>
        /// LotMasterID is a nullable int, so an absent lot reads as null, while the other int IDs
        /// in this class read as 0.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? LotMasterID { get; set; }
        [DataMember(IsRequired = false)]
        public string GUID { get; set; }


        /// <summary>
        /// From here down to HDStatus the properties carry no DataMember attribute, and their int
        /// IDs default to 0 when unset.
        /// </summary>
        public string RegisteredBy { get; set; }

        public int MasterID { get; set; }

        //Status of the SELECTED ticket (master or child ticket)
        [DataMember(IsRequired = false)]
        public HelpDeskStatusEnum HDStatus { get; set; }

        public WorkOrderActionEnum Action { get; set; }



        public int RelatedBuildingMasterID { get; set; }

        public int RelatedRoomMasterID { get; set; }
        
        public int RelatedBuildingPartMasterID { get; set; }



        public int AssignedSectionMasterID { get; set; }

        public int AssignedUserMasterID { get; set; }

        /// <summary>
        /// These display names sit beside the matching ID properties but are set on their own, so
        /// nothing here keeps BuildingName in step with RelatedBuildingMasterID.
        /// </summary>
        public string TopicName { get; set; }
        public string Description { get; set; }
        public string BuildingName { get; set; }
        public string RoomName { get; set; }
        public string BuildingPartName { get; set; }
        

        /// <summary>
        /// InternalRejectionText and MessageToReporter are separate strings from MessageToCustomer
        /// at the end of the class, and each is null until set.
        /// </summary>
        public string InternalRejectionText { get; set; }
        public string MessageToReporter { get; set; }

        [DataMember(IsRequired = false)]
        public string PlacementDescription { get; set; }


        [DataMember(IsRequired = false)]
        public int TopicMasterID { get; set; }


        [DataMember(IsRequired = false)]
        public int RegionMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public List<MobilePhoto> Photos { get; set; }

        [DataMember(IsRequired = false)]
        public List<MobileContactPerson> ContactPersons { get; set; }

        [DataMember(IsRequired = false)]
        public int DeadlineDaysAfter { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsEditable { get; set; }

        [DataMember(IsRequired = false)]
        public List<LayerFieldInstanceMobile> LayerData { get; set; }

        [DataMember(IsRequired = false)]
        public double MapX { get; set; }

        [DataMember(IsRequired = false)]
        public double MapY { get; set; }

        [DataMember(IsRequired = false)]
        public int DrawingMasterID { get; set; }

        [DataMember(IsRequired = false)]
        public int FloorMasterID { get; set; }

        /// <summary>
        /// PlacementMobile is a separate object from MapX, MapY, DrawingMasterID and FloorMasterID,
        /// and nothing in this class ties them together.
        /// </summary>
        [DataMember(IsRequired = false)]
        public PlacementMobile PlacementMobile { get; set; }

        [DataMember(IsRequired = false)]
        public string MessageToCustomer { get; set; }
    }
}
