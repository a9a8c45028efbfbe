/*
 * A 3D screenshot as bytes together with the clicked world position, the click direction and the
 * camera direction, each split into X, Y and Z doubles, and a YFov value. PlacementImages carries
 * one of these as Screenshot3D.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class PlacementImage3D
    {
        public byte[] CubeViewScreenshotBytes { get; set; }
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
    }
}
