/*
 * One meter reading: the meter's MasterID, the read value and the date it was taken.
 */
using System;
using System.Reflection;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class MeasurementMobile
    {
        public int MeterMasterID { get; set; }
        public double MeasurementValue { get; set; }
        public DateTime MeasurementDate { get; set; }
    }
}
