using System;
using System.Linq;
using System.Reflection;

namespace FM.Service
{
    /// <summary>
    /// Plan schedule sent to mobile clients. Start and end dates are UTC, so convert them before
    /// showing them or comparing them with local dates.
    /// </summary>
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class PreventivePlanMobile
    {
        // Interval is a integer that defines the amount of specified intervals between next due date.
        // For example an interval of 2 and intervalType of month will have an interval of every 2 months.
        public int Interval { get; set; }
        // If periodic is true, duration represents number of hours for the work next order.
        // Otherwhise it represents the number of day at each next due date that the work order is enabled.
        public int Duration { get; set; }
        // The date from which the preventive plan is valid
        public DateTime StartDateUTC { get; set; }
        // The date until the preventive plan will generate reports. Null if no end date has been set
        public DateTime? EndDateUTC { get; set; }
        // Determines the interval from startdate and the period between work order is generated.
        // Year: Generates year between next due date.
        // Month: Generates month between next due date.
        // Week: Generates week between next due date.
        // Day: Generates day between next due date.
        // FrequencyInUreTimeValue: Generates periodic work orders.
        public PlanIntervalMobileTypeEnum IntervalType { get; set; }
        // Holds info about which weekdays the preventive plan is active
        // Only in use if IntervalType = PlanIntervalMobileTypeEnum.Day
        public String Weekdays { get; set; }
        // This property indicates for which day each month the preventive plan should apply. 
        // This is only used when the interval type is of type: PlanIntervalMobileTypeEnum.Month.
        public int MonthRepeatOnDay { get; set; }
        /// <summary>
        /// Day of month and month for a yearly repeat. Read them as a pair, since neither alone
        /// gives a date.
        /// </summary>
        public int YearRepeatOnDayOfMonth { get; set; }
        public int YearRepeatOnMonth { get; set; }
    }
}
