/*
 * Describes one folder in the work order list by ID, object type, name, counts, header and offline
 * flags, a badge flag, sort direction, icon, icon colour and content type.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class WorkOrderFolder {
        public int FolderID { get; set; }
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Count is a string and CountNumber is an int; both are set on their own, and nothing here
        /// keeps them equal.
        /// </summary>
        public string Count { get; set; }
        public int CountNumber { get; set; }
        public bool IsHeader { get; set; }
        public bool AvailableForOffline { get; set; }
        public bool ShowOnBadge { get; set; }

        [DataMember(IsRequired = false)]
        public WorkOrderFolderSortDirectionEnum SortDirection { get; set; }

        [DataMember(IsRequired = false)]
        public string Icon { get; set; }

        [DataMember(IsRequired = false)]
        public UInt32 IconColor { get; set; }


        [DataMember(IsRequired = false)]
        public ViewContentTypeEnum Type { get; set; }

    }
}
