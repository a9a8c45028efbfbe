/*
 * Places a report's subject by drawing, building and floor IDs, and by near and far 2D image URLs
 * with a map position. It also holds a 3D image URL with a world position, click and camera
 * directions, a vertical field of view, an element ID and an access flag.
 */
using System;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewPlacement {
        public int DrawingMasterID { get; set; }
        public int BuildingMasterID { get; set; }
        public int FloorMasterID { get; set; }
        public string Image2DNearUrl { get; set; }
        public string Image2DFarUrl { get; set; }
        public double MapPositionX { get; set; }
        public double MapPositionY { get; set; }
        public string Image3DUrl { get; set; }
        /// <summary>
        /// Each 3D quantity is split into separate X, Y and Z doubles that all default to 0, so an
        /// unset position reads as the origin.
        /// </summary>
        public double WorldPositionX { get; set; }
        public double WorldPositionY { get; set; }
        public double WorldPositionZ { get; set; }
        public double ClickDirectionX { get; set; }
        public double ClickDirectionY { get; set; }
        public double ClickDirectionZ { get; set; }
        public double CameraDirectionX { get; set; }
        public double CameraDirectionY { get; set; }
        public double CameraDirectionZ { get; set; }
        public double YFov { get; set; }
        public int ElementID { get; set; }
        public Boolean HasAccess { get; set; }
    }
}
