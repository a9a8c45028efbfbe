/*
 * A pickable entry with a name, a detail text and its MasterID; SelectableEntryResponse returns a
 * list of them.
 */
using System;

using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class SelectableEntry
    {
        public String Name { get; set; }
        public String Detail { get; set; }
        public int MasterID { get; set; }
    }
}
