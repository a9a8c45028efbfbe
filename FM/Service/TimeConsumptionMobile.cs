/*
 * Records an Amount booked against a work order, identified by its MasterID, with a description.
 * The time account is optional and is given both by ID and by name, and the two are set
 * separately.
 */
using System.Runtime.Serialization;
using System.Reflection;

namespace FM.Service {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public class TimeConsumptionMobile {

        public int WorkOrderMasterID { get; set; }
        public string Description { get; set; }
        public int Amount { get; set; }

        [DataMember(IsRequired = false)]
        public string TimeAccountName { get; set; }

        [DataMember(IsRequired = false)]
        public int TimeAccountMasterID { get; set; }

    }
}
