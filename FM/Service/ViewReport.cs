/*
 * Forms the top level of a report view: title fields, a combined title, an optional placement,
 * header parts and body parts. CombinedTitle is stored on its own and is not built here from the
 * other two titles.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewReport {
        public string TitleField { get; set; }
        public string IdentificationField { get; set; }
        public string CombinedTitle { get; set; }

        [DataMember(IsRequired = false)]
        public ViewPlacement Placement { get; set; }
        public List<ViewHeaderPart> Headers { get; set; }

        public List<ViewBodyPart> BodyParts { get; set; }
    }
}
