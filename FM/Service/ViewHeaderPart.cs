/*
 * Forms the header block of a report: a title and three lists of report lines, two named as
 * columns A and B and one general list. Every member is optional, so any list may be null when
 * absent.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewHeaderPart {
        [DataMember(IsRequired=false)]
        public string Title { get; set; }
        [DataMember(IsRequired = false)]
        public List<ViewReportLine> ReportColumnA { get; set; }
        [DataMember(IsRequired = false)]
        public List<ViewReportLine> ReportColumnB { get; set; }
        [DataMember(IsRequired = false)]
        public List<ViewReportLine> ReportLines { get; set; }
    }
}
