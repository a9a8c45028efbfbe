/*
 * Describes an object a helpdesk case can attach to: its type and ID, building, available topic
 * IDs, classification ID and name, asset label, room category and room name.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Reflection;

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class HelpdeskObjectInfo
    {
        #region Properties
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public int MasterID { get; set; }
        public int BuildingMasterId { get; set; }
        /// <summary>
        /// Null unless set; topic IDs are listed per object here, as they are on BuildingInfo.
        /// </summary>
        public List<int> AvailableTopicMasterIds { get; set; }
        public int ClassificationMasterID { get; set; }
        public string ClassificationName { get; set; }
        public string AssetLabel { get; set; }
        public string RoomCategory { get; set; }
        public string RoomName { get; set; }
		#endregion
	}
}
