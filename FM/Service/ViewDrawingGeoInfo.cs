/*
 * Links a cache path with the Drawing2Site transformation, which is stored as a
 * ViewUVTransformation reference that starts null.
 */
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewDrawingGeoInfo {
        public string CachePath { get; set; }
        public ViewUVTransformation Drawing2Site { get; set; }
    }


      
}
