/*
 * Describes where something is placed: related building, room, asset and lot IDs, floor and
 * drawing IDs, map coordinates, geographic coordinates and a description.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class PlacementMobile
    {
        public int RelatedBuildingMasterID { get; set; }
        public int RelatedRoomMasterID { get; set; }
        public int RelatedAssetMasterID { get; set; }
        public int RelatedLotMasterID { get; set; }
        public int FloorMasterID { get; set; }  
        public int DrawingMasterID { get; set; }  
        /// <summary>
        /// Map and geographic coordinates are nullable, so a placement can carry either pair, both
        /// or neither.
        /// </summary>
        public Double? MapX { get; set; }
        public Double? MapY { get; set; }
        public Double? Latitude { get; set; }
        public Double? Longitude { get; set; }
        public string PlacementDescription { get; set; }
    }
}
