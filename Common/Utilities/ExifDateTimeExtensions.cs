using System;
using System.Globalization;

namespace Common.Utilities
{
    /// <summary>
    /// Photo times: EXIF writes the camera's local time as "yyyy:MM:dd HH:mm:ss"; the app keeps them in UTC as
    /// "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    public static class ExifDateTimeExtensions
    {
        const string ExifFormat = "yyyy:MM:dd HH:mm:ss";
        const string CalbedexFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>The EXIF time as the app's UTC text; null when it cannot be read.</summary>
        public static string ConvertExifDateTimeToCalbedexDateTimeStringUTC(this string exifDateTime)
        {
            return exifDateTime.ConvertExifDateTimeToDateTimeUTC()?.ToString(CalbedexFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>An EXIF time, or a time already in the app's UTC text, as a UTC time; null when it cannot be read.</summary>
        public static DateTime? ConvertExifDateTimeToDateTimeUTC(this string dateTime)
        {
            if (DateTime.TryParseExact(dateTime, CalbedexFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime utc))
            {
                return utc;
            }
            if (DateTime.TryParseExact(dateTime, ExifFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime local))
            {
                return local.ToUniversalTime();
            }
            return null;
        }
    }
}
