/*
 * Describes a meter by number and type with its latest reading, plus an optional overflow value,
 * delivery ID, unit and active and external flags.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class MeterMobile
    {
        public int MasterID { get; set; }
        public String MeterNumber { get; set; }
        public String MeterType { get; set; }
        /// <summary>
        /// Both latest-reading fields are nullable, so having no reading can be sent as null rather
        /// than as 0 and DateTime.MinValue.
        /// </summary>
        public Double? LatestMeasurementValue { get; set; }
        public DateTime? LatestMeasurementDate { get; set; }
        [DataMember( IsRequired = false )]
        public Double OverflowValue { get; set; }
        [DataMember( IsRequired = false )]
        public String DeliveryID { get; set; }
        [DataMember( IsRequired = false )]
        public EnergyMobileUnitEnum Unit { get; set; }
        [DataMember( IsRequired = false )]
        public bool IsActive { get; set; }
        [DataMember( IsRequired = false )]
        public bool IsExternal { get; set; }
    }
}
