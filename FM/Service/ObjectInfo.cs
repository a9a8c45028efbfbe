/*
 * Describes an object for the client: its MasterID, an integer object type code, available topic
 * IDs, building ID, QR code version, classification ID and name, asset label, and room category
 * and name.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ObjectInfo
    {
        public int MasterID { get; set; }
        public int CalbedexFmObjectType { get; set; }
        public List<int> AvailableTopicMasterIds { get; set; }
        public int BuildingMasterId { get; set; }
        public int QRCodeVersion { get; set; }
        public int ClassificationMasterID { get; set; }
        public string ClassificationName { get; set; }
        public string AssetLabel { get; set; }
        public string RoomCategory { get; set; }
        public string RoomName { get; set; }
    }
}
