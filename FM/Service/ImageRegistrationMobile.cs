/*
 * Registers an image: action, master ID, name, description, optional building and floor, room,
 * optional map position, raw photo bytes and a 3D flag.
 */
namespace FM.Service
{
    using System;
    using System.Reflection;
    
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class ImageRegistrationMobile
    {
        #region Properties
        public AssetActionEnum Action { get; set; }
        public int MasterID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Building, floor and map values are nullable, while the room ID is a plain int that reads
        /// zero when unset.
        /// </summary>
        public int? RelatedBuildingMasterID { get; set; }
        public int RelatedRoomMasterID { get; set; }
        public double? MapX { get; set; }
        public double? MapY { get; set; }
        public int? RelatedFloorMasterID { get; set; }
        /// <summary>
        /// Raw image bytes; null when no image was attached.
        /// </summary>
        public byte[] Photo { get; set; }
        public bool Is3D { get; set; }
        #endregion
    }
}
