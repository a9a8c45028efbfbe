/*
 * Holds a latitude/longitude pair that round-trips through a "lat;lon" string with "." decimals
 * regardless of culture. It converts to and from the geolocator plugin's Position and computes
 * great-circle distance in kilometres. Text that cannot be parsed becomes (0, 0), which
 * IsAvailable treats as no position.
 */
using System;
using System.Globalization;
namespace FMApp.Common.Models
{
    public class GeoPosition

    {
        private const char geoPositionSeparator = ';';
        public GeoPosition() : this(0, 0)
        {

        }

        /// <summary>
        /// Fixing the decimal separator keeps parsing and formatting independent of the device
        /// culture; field initialisers run before any constructor body, so the string constructor
        /// can use this field.
        /// </summary>
        private readonly NumberFormatInfo numberFormatProvider = new NumberFormatInfo
        {
            NumberDecimalSeparator = "."
        };

        public GeoPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public GeoPosition(Plugin.Geolocator.Abstractions.Position input)
            : this(input.Latitude, input.Longitude)
        {
        }

        /// <summary>
        /// E.g. "55.5;12.25" gives 55.5 and 12.25. Null input, a missing second part or a
        /// non-numeric part leave both values at 0, and parts after the second are ignored.
        /// </summary>
        public GeoPosition(string semiColorSepratedLatLong)
        {
            try
            {
                string[] latLong = semiColorSepratedLatLong.Split(geoPositionSeparator);
                this.Latitude = Convert.ToDouble(latLong[0], this.numberFormatProvider);
                this.Longitude = Convert.ToDouble(latLong[1], this.numberFormatProvider);
            }
            catch //If position parsing fails - white lable it
            {
                this.Latitude = 0;
                this.Longitude = 0;
            }
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// (0, 0), which is both the default and the parsing fallback, reports false.
        /// </summary>
        public bool IsAvailable => !(Latitude + Longitude == 0);

        public string ToSemiColonSepString()
        {
            string latStr = this.Latitude.ToString(numberFormatProvider);
            string lonStr = this.Longitude.ToString(numberFormatProvider);
            return $"{latStr}{geoPositionSeparator}{lonStr}";
        }

        /// <summary>
        /// Rounds to two decimals, then formats with "N", which uses the current culture's group
        /// and decimal separators.
        /// </summary>
        public string GetDistanceString(double latitude, double longitude) => $"∼ {GetDistanceTo(latitude, longitude, 2).ToString("N")} km";

        public double GetDistanceTo(double latitude, double longitude) => Distance(Latitude, Longitude, latitude, longitude);

        /// <summary>
        /// A call with only two numbers binds to the unrounded overload above; passing a decimal
        /// count selects this one.
        /// </summary>
        public double GetDistanceTo(double latitude, double longitude, int roundToDecimals = 2) => GetDistanceTo(new GeoPosition(latitude, longitude), roundToDecimals);

        public double GetDistanceTo(GeoPosition other, int roundToDecimals = 2) => Math.Round(Distance(Latitude, Longitude, other.Latitude, other.Longitude), roundToDecimals);

        public double GetDistanceTo(GeoPosition other) => Distance(Latitude, Longitude, other.Latitude, other.Longitude);

        /// <summary>
        /// Uses the spherical law of cosines. Clamping to [-1, 1] keeps rounding from pushing Acos
        /// out of range and returning NaN. The angle in degrees times 60 gives nautical miles,
        /// times 1.1515 gives statute miles, and times 1.609344 gives kilometres.
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2) => Rad2Deg(Math.Acos(Math.Min(1d, Math.Max(-1d, Math.Sin(Deg2Rad(lat1)) *
                          Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) *
                          Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(lon1 - lon2)))))) * 60d * 1.1515d * 1.609344D;

        private static double Deg2Rad(double deg) => (deg * Math.PI / 180.0);

        private static double Rad2Deg(double rad) => (rad / Math.PI * 180.0);

        public Plugin.Geolocator.Abstractions.Position ToXamarinPosition()
        {
            return new Plugin.Geolocator.Abstractions.Position
            {
                Latitude = Latitude,
                Longitude = Longitude
            };
        }
    }
}
