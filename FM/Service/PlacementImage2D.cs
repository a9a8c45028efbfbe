/*
 * A 2D screenshot as bytes, the clicked point as ClickX and ClickY, and four further doubles U, V,
 * H and W; PlacementImages holds a near and a far instance.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class PlacementImage2D
    {
        public byte[] TileViewScreenshotBytes { get; set; }
        public double ClickX { get; set; }
        public double ClickY { get; set; }
        public double U { get; set; }
        public double V { get; set; }
        public double H { get; set; }
        public double W { get; set; }
    }
}
