/*
 * Holds one building's record: identity, name and address, a single latitude/longitude point plus
 * a list of coordinates, the account, project and topic IDs available to it, related region and
 * contact IDs, flags for 3D, rooms, helpdesk, access and handover locking, an image link and layer
 * field values. The empty constructor assigns nothing, so each list starts null, each flag false
 * and each number zero.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BuildingInfo
    {
        //Constructor
        public BuildingInfo()
        {
        }

        #region Properties
        /// <summary>
        /// Both ID lists are flagged not required and default to null, so readers should handle
        /// null as well as an empty list.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<int> AvailableAccountMasterIds { get; set;}

        [DataMember(IsRequired = false)]
        public List<int> AvailableProjectMasterIds { get; set;}

        public string Detail { get; set; }

        public int MasterID { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// Latitude and Longitude give one point, while Coordinates holds a list of Coordinate
        /// points; the two are set independently.
        /// </summary>
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public List<Coordinate> Coordinates { get; set;}

        public List<int> AvailableTopicMasterIds { get; set;}

        public List<int> RelatedRegionIDs { get; set; }

        /// <summary>
        /// Zero is also the default, so an unset value cannot be told apart from an ID of zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int BIM_BuildingBaseID { get; set; }

        [DataMember(IsRequired = false)]
        public bool Has3D { get; set; }

        [DataMember(IsRequired = false)]
        public bool ContainsRooms { get; set; }

        [DataMember(IsRequired = false)]
        public string EstateName { get; set; }

        /// <summary>
        /// NameAndAlternativeName is stored on its own; nothing here builds it from Name.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string NameAndAlternativeName { get; set; }

        [DataMember(IsRequired = false)]
        public bool ShowInHelpDesk { get; set; }

        [DataMember(IsRequired = false)]
        public bool HasAccessTo { get; set; }

        /// <summary>
        /// These flags read as false whenever a caller or payload leaves them unset.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsLockedByHandover { get; set; }

        [DataMember(IsRequired = false)]
        public string ImageURL { get; set; }

        [DataMember(IsRequired = false)]
        public List<LayerFieldInstanceMobile> LayerData { get; set; }

        /// <summary>
        /// These contact ID lists match the pair on BuildingPageInfo by name but are filled
        /// separately.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<int> RelatedContactPersonMasterIDs { get; set; }

        [DataMember(IsRequired = false)]
        public List<int> RelatedSuppliersContactPersonMasterIDs { get; set; }

        #endregion
    }
}
