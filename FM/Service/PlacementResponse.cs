/*
 * Returns the building, room and building part a placement resolves to, each by ID and name, plus
 * an optional BIM element name and ID.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class PlacementResponse
    {
        public int BuildingMasterID { get; set; }
        public int RoomMasterID { get; set; }
        public int BuildingPartMasterID { get; set; }
        public String BuildingName { get; set; }
        public String RoomName { get; set; }
        public String BuildingPartName { get; set; }
        /// <summary>
        /// Optional; when absent the name stays null and BIMElementID stays 0.
        /// </summary>
        [DataMember( IsRequired = false )]
        public String BIMElementName { get; set; }
        [DataMember( IsRequired = false )]
        public int BIMElementID { get; set; }
    }
}
