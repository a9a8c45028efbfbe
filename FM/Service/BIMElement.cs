/*
 * Describes one BIM element with a render colour, map position, related room, name and two lists
 * of name-value properties.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class BIMElement
    {
        #region Properties
        [DataMember(IsRequired = false)]
        public string UniqueID { get; set; }
        public int RenderColor { get; set; }
        /// <summary>
        /// ExternalID is an int here, while AssetMobile stores its ExternalID as a string.
        /// </summary>
        public int ExternalID { get; set; }
        public double MapX { get; set; }
        public double MapY { get; set; }
        public int RelatedRoomMasterID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// BaseInfo and Properties share the BIMProperty shape and stay null until assigned.
        /// </summary>
        public List<BIMProperty> BaseInfo { get; set; }
        public List<BIMProperty> Properties { get; set; }
		#endregion
	}
}
