/*
 * Adds whole days to a date while keeping its time of day and its Kind.
 */
using System;

namespace Common.Models
{
    public static class DateTimeExtensions
    {
        public static DateTime AddDaysKeepTimeOfDay(this DateTime date, int days)
        {
            return DateTime.SpecifyKind(date.Date.AddDays(days) + date.TimeOfDay, date.Kind);
        }
    }
}
