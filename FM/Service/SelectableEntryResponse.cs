/*
 * Wraps a list of SelectableEntry items; the list is null unless assigned.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class SelectableEntryResponse
    {
        public List<SelectableEntry> Entries { get; set; }
    }
}
