/*
 * Pairs a room, as RoomMobile, with a ViewReport under its own MasterID.
 */
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class RoomReport
    {
        public int MasterID { get; set; }
        public ViewReport Report { get; set; }
        public RoomMobile Room { get; set; }
    }
}
