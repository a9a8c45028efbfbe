/*
 * Collects up to three placement screenshots: one 3D view and a near and a far 2D view. Each is
 * optional and stays null when not sent.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public class PlacementImages
    {
        [DataMember(IsRequired = false)]
        public PlacementImage3D Screenshot3D { get; set; }
        [DataMember(IsRequired = false)]
        public PlacementImage2D Screenshot2DNear { get; set; }
        [DataMember(IsRequired = false)]
        public PlacementImage2D Screenshot2DFar { get; set; }
    }
}
