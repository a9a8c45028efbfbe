// Stands in for Plugin.Geolocator (CrossGeolocator.Current, IGeolocator, Position). The device's position is the
// environment variable FM_GEO_POSITION ("latitude,longitude", invariant culture), read at each call; without it
// location is switched off and GetPositionAsync fails with GeolocationError.PositionUnavailable, as on a device
// whose location providers are all disabled.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized,
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();

        class GeolocatorImplementation : IGeolocator
        {
            static string Setting => Environment.GetEnvironmentVariable("FM_GEO_POSITION");

            public bool IsGeolocationAvailable => true;

            public bool IsGeolocationEnabled => !string.IsNullOrEmpty(Setting);

            /// <summary>
            /// timeout, token and includeHeading are ignored, and the result or failure comes back
            /// at once. The plugin waits for a fix, gives up after timeout and can be cancelled
            /// through token.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                string setting = Setting;
                if (string.IsNullOrEmpty(setting))
                    return Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable));
                string[] parts = setting.Split(',');
                return Task.FromResult(new Position(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
            }
        }
    }
}
