/*
 * Carries the same room members as RoomInfo plus an optional RoomActionEnum Action, so the two
 * types must be kept in step when a room member is added. RoomReport embeds one of these.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service {
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class RoomMobile {
        /// <summary>
        /// Optional; when absent from a message it holds the enum's zero value.
        /// </summary>
        [DataMember( IsRequired = false )]
        public RoomActionEnum Action { get; set; }
        public int MasterID { get; set; }
        public int BuildingMasterId { get; set; }
        public int FloorMasterId { get; set; }
        public string AreaText { get; set; }
        public string Name { get; set; }
        public string CategoryText { get; set; }
        public string FloorText { get; set; }
        public string AssetCountText { get; set; }
        public uint Color { get; set; }
        public HelpdeskObjectInfo HelpdeskInfo { get; set; }
        [DataMember( IsRequired = false )]
        public string RoomName { get; set; }
        [DataMember( IsRequired = false )]
        public string RoomNumber { get; set; }
        public List<LayerFieldInstanceMobile> LayerData { get; set; }
    }
}
