/*
 * Represents a row in a work order list, with ID, title, description, related text, status and an
 * optional work order number. DisplayDate is a ready string, while SortDate is a separate DateTime
 * used for ordering, and the two are not linked here.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class WorkOrderListItem {
        public int MasterID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Related { get; set; }
        public string Status { get; set; }
        public string DisplayDate { get; set; }
        public DateTime SortDate { get; set; }
        [DataMember(IsRequired = false)]
        public string WorkOrderNumber { get; set; }
    }
}
