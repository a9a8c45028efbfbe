/*
 * Holds three double components, X, Y and Z, each of which defaults to 0.
 */
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewUVTransformationVec3 {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
