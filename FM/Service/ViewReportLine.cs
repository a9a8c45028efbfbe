/*
 * Represents one key and value line of a report, with a sort order, a line type, linked master IDs
 * and a link value. IsLink and LinkValue are set independently, and PriorityColor is an unsigned
 * 32-bit value that reads as 0 when absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewReportLine {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsLink { get; set; }
        public int SortOrder { get; set; }
        public ReportLineTypeEnum LineType { get; set; }
        public List<int> MasterIds { get; set; }
        public string LinkValue { get; set; }

        [DataMember(IsRequired = false)]
        public UInt32 PriorityColor { get; set; }
    }
}
