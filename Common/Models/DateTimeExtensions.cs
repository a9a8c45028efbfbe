using System;

namespace Common.Models
{
    public static class DateTimeExtensions
    {
        /// <summary>The same time of day the given number of days later, across changes of daylight saving time.</summary>
        public static DateTime AddDaysKeepTimeOfDay(this DateTime date, int days)
        {
            return DateTime.SpecifyKind(date.Date.AddDays(days) + date.TimeOfDay, date.Kind);
        }
    }
}
