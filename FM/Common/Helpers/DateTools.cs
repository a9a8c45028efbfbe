using System;

namespace FM.Common.Helpers
{
    /// <summary>
    /// Helper class to add and compare dates.
    /// </summary>
    public class DateTools
    {
        /// <summary>
        /// Shifts the date by whole days and keeps the input's time of day. The result's Kind is
        /// always Unspecified.
        /// </summary>
        public static DateTime AddDaysKeepTimeOfDay(DateTime input, int daysToAdd)
        {
            //save unspecified datetimekind and only care about time of day and date.
            DateTime timeinput = new DateTime(input.Year, input.Month, input.Day, 12, 00, 00, 00, DateTimeKind.Unspecified);
            timeinput = timeinput.AddDays(daysToAdd);
            // The original time is put back only after the day shift, so 23:30 plus one day gives
            // 23:30 on the next calendar date.
            return new DateTime(timeinput.Year, timeinput.Month, timeinput.Day, input.Hour, input.Minute, input.Second, input.Millisecond);
        }

        public static int GetDateDifferenceInDays(DateTime input1, DateTime input2)
        {
            var input1TimeCutOff = new DateTime(input1.Year, input1.Month, input1.Day, 0, 0, 0);
            // Noon on the second date makes the tick difference whole days plus 0.5, so Floor
            // gives the calendar-day count in either direction. One day earlier gives -0.5, which
            // floors to -1.
            var input2TimeCutOff = new DateTime(input2.Year, input2.Month, input2.Day, 12, 0, 0);
            return (int)Math.Floor((input2TimeCutOff.Ticks - input1TimeCutOff.Ticks) / (double)TimeSpan.TicksPerDay);
        }
    }
}
