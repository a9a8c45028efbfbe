/*
 * Describes one drawing for display by identifiers, name, number, level, type, discipline and
 * subdiscipline, visibility and approval flags, a fragment ID, geometry and scale.
 */
using System;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewDrawing {
        public int ID { get; set; }
        public string ExternalID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string LevelExternalID { get; set; }
        public DrawingTypeEnum Type { get; set; }
        public bool Hidden { get; set; }
        public string Discipline { get; set; }
        public string SubDiscipline { get; set; }
        public Boolean Approved { get; set; }
        public int FragmentID { get; set; }
        /// <summary>
        /// Geometry is a reference that may be null and Scale is a nullable double, so a drawing
        /// may lack either one.
        /// </summary>
        public ViewDrawingGeoInfo Geometry { get; set; }
        public Double? Scale { get; set; }
    }
}
