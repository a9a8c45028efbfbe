/*
 * Holds a version as a list of integer parts and does no parsing itself; the list starts null.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class VersionParser {
        public List<int> VersionNumbers { get; set; }
    }
}
