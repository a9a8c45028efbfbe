/*
 * Carries a new helpdesk request: the object and its type, topic, description, reporter name,
 * email and phone, placement text, complaint flag, optional position or lot, photos as one byte
 * array or as a list, region, GUID and layer field values.
 */
namespace FM.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class HelpDeskServiceRequest
    {
        #region Properties
        public int ObjectMasterID { get; set; }
        /// <summary>
        /// Object type is a plain int here, while other types hold it as CalbedexFmObjectTypeEnum,
        /// so a reader must convert it.
        /// </summary>
        public int CalbedexFmObjectType { get; set; }
        public int TopicMasterID { get; set; }
        public string RequestDescription { get; set; }
        public string UserEmail { get; set; }
        public string UserPhoneNo { get; set; }
        public string UserName { get; set; }
        public string PlacementDescription { get; set; }
        public bool IsComplaint { get; set; }
        [DataMember(IsRequired = false)]
        public Nullable<double> Latitude { get; set; }
        [DataMember(IsRequired = false)]
        public Nullable<double> Longitude { get; set; }
        [DataMember(IsRequired = false)]
        public Nullable<int> LotMasterID { get; set; }
        /// <summary>
        /// A single photo as raw bytes sits beside the Photos list, and both are optional.
        /// </summary>
        [DataMember(IsRequired = false)]
        public byte[] PhotoByteArray { get; set; }
        [DataMember(IsRequired = false)]
        public string GUID { get; set; }
        /// <summary>
        /// When unset this reads as zero.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int RegionMasterId { get; set; }
        [DataMember(IsRequired = false)]
        public List<MobilePhoto> Photos { get; set; }
        [DataMember(IsRequired = false)]
        public List<LayerFieldInstanceMobile> LayerData { get; set; }
        #endregion
    }
}
