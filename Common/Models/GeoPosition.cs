/*
 * Stores a latitude and longitude, converts it to and from a semicolon-separated string, and
 * measures great-circle distance in kilometres. A position of exactly 0,0, which is also what the
 * string constructor leaves on bad input, counts as unavailable.
 */
using System;
using System.Globalization;

namespace Common.Models
{
    public class GeoPosition
    {
        const char Separator = ';';

        public GeoPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public GeoPosition(string semicolonSeparatedLatLong)
        {
            // "12.5;7.25" gives latitude 12.5 and longitude 7.25; null, a missing part or an
            // unparsable number leaves both at 0, and parts after the second are ignored.
            var parts = (semicolonSeparatedLatLong ?? "").Split(Separator);
            if (parts.Length >= 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
            {
                Latitude = latitude;
                Longitude = longitude;
            }
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool IsAvailable => Latitude != 0 || Longitude != 0;

        public string ToSemiColonSepString()
        {
            // Invariant culture keeps a decimal point, so the string parses back through the
            // string constructor.
            return Latitude.ToString(CultureInfo.InvariantCulture) + Separator + Longitude.ToString(CultureInfo.InvariantCulture);
        }

        public double GetDistanceTo(double latitude, double longitude)
        {
            return Distance(Latitude, Longitude, latitude, longitude);
        }

        public string GetDistanceString(double latitude, double longitude)
        {
            // Rounded to two places and then formatted with the current culture's "N" pattern, for
            // example "∼ 111.19 km".
            return "∼ " + Math.Round(GetDistanceTo(latitude, longitude), 2).ToString("N") + " km";
        }

        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            // Uses the spherical law of cosines; clamping keeps rounding error just past ±1 from
            // making Acos return NaN.
            double cos = Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(lon1 - lon2));
            // Arc degrees times 60 nautical miles, 1.1515 miles per nautical mile and 1.609344 km
            // per mile; one degree of latitude gives about 111.19 km.
            return Math.Acos(Math.Min(1, Math.Max(-1, cos))) * 180.0 / Math.PI * 60 * 1.1515 * 1.609344;
        }

        static double Deg2Rad(double deg) => deg * Math.PI / 180.0;
    }
}
