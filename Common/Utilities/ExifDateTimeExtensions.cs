/*
 * Turns a photo date string into UTC. It accepts either the app's UTC form or the EXIF local form,
 * and the string overload formats the result back into the app's form.
 */
using System;
using System.Globalization;

namespace Common.Utilities
{
    // EXIF writes the camera's local time as "yyyy:MM:dd HH:mm:ss"; the app keeps UTC as "yyyy-MM-ddTHH:mm:ssZ"
    public static class ExifDateTimeExtensions
    {
        const string ExifFormat = "yyyy:MM:dd HH:mm:ss";
        const string CalbedexFormat = "yyyy-MM-ddTHH:mm:ssZ";

        public static string ConvertExifDateTimeToCalbedexDateTimeStringUTC(this string exifDateTime)
        {
            return exifDateTime.ConvertExifDateTimeToDateTimeUTC()?.ToString(CalbedexFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime? ConvertExifDateTimeToDateTimeUTC(this string dateTime)
        {
            // The app's form is tried first and kept as UTC. An EXIF value is read in the device's
            // time zone, so 14:00:00 on a device two hours ahead of UTC becomes 12:00 UTC.
            if (DateTime.TryParseExact(dateTime, CalbedexFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime utc))
            {
                return utc;
            }
            if (DateTime.TryParseExact(dateTime, ExifFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime local))
            {
                return local.ToUniversalTime();
            }
            // Null or any other format gives null, and the string overload then returns null as
            // well.
            return null;
        }
    }
}
