/*
 * Bundles a RoomMobile with map X/Y coordinates and drawing and floor master IDs.
 */
using FM.Service;

namespace FM.Common.ViewModels
{
    public class RoomMobileAndMapPos
    {
        public RoomMobile RoomMobile { get; set; }
        public double MapX { get; set; }
        public double MapY { get; set; }

        public int DrawingMasterID { get; set; }
        public int FloorMasterID { get; set; }

    }
}
