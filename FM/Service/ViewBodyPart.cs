/*
 * Represents one dated entry in a report body: a timestamp, its display string, a title, report
 * lines, attachments and a type marker. EntryDate and EntryDateString are set separately, and
 * nothing here keeps them equal.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Collections.Generic;

namespace FM.Service {

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class ViewBodyPart {
        public DateTime EntryDate { get; set; }
        public string EntryDateString { get; set; }
        public string EntryTitle { get; set; }
        public List<ViewReportLine> ReportLines { get; set; }
        public List<ViewCommentAttachmentBase> Attachments { get; set; }

        [DataMember(IsRequired = false)]
        public ViewBodyPartTypeEnum ViewBodyPartType { get; set; }

    }
}
