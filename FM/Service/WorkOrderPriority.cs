/*
 * Describes a priority option by ID, name, colour, default flag and an integer Value. Color is a
 * string here, unlike the unsigned colour fields in the view types, and IsDefaultPriority is false
 * when absent.
 */
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class WorkOrderPriority {
        public int MasterID { get; set; }
        public string Name { get; set; }

        [DataMember(IsRequired = false)]
        public string Color { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsDefaultPriority { get; set; }

        public int Value { get; set; }

    }
}
