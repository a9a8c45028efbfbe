/*
 * Bundles what is shown for one object: notices, name and description, history items, a master
 * data string and service level items. None of the lists is initialized, so each may be null.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ObjectHistoryAndData
    {
        public List<Notice> Notices { get; set; }

        public string ObjectName { get; set; }
        public string ObjectDescription { get; set; }
        public List<HistoryItem> HistoryItems { get; set; }
        public string MasterData { get; set; }
        public List<ServiceLevelItem> ServiceLevelItems { get; set; }
    }
}
