/*
 * Groups an origin and two vectors, UVec and VVec, each a ViewUVTransformationVec3; all three are
 * references that start null.
 */
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewUVTransformation {
        public ViewUVTransformationVec3 Origin { get; set; }
        public ViewUVTransformationVec3 UVec { get; set; }
        public ViewUVTransformationVec3 VVec { get; set; }
    }
}
