/*
 * Shared helper that reads the device position after a permission check and stores the last good
 * position in the application properties. It raises events telling whether the device moved
 * farther than a set distance from the stored one. StartMonitoring sets that distance, fetches
 * once at the start and then every ten seconds until StopMonitoring. GetLocation can also be
 * called directly. PermissionStatusUpdated is raised only when the permission result differs from
 * the previous check.
 */
using System;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace Common.Utilities
{
    public class LocationHelper
    {
        const string SavedPositionKey = "LocationHelper.SavedPosition";
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        static readonly TimeSpan MonitoringInterval = TimeSpan.FromSeconds(10);

        public static LocationHelper Instance { get; } = new LocationHelper();

        /// <summary>
        /// Cached copy of the stored position; it is loaded on first read and shared by all
        /// instances.
        /// </summary>
        static GeoPosition savedPosition;

        bool monitoring;
        /// <summary>
        /// Distance in meters that separates a minor change from a major one; it is 50 until
        /// StartMonitoring sets it.
        /// </summary>
        double majorDistanceMeters = 50;
        /// <summary>
        /// Null before the first check, so the first GetLocation always raises
        /// PermissionStatusUpdated.
        /// </summary>
        bool? permissionGranted;

        public event EventHandler<GeoPosition> MinorPositionChange;

        public event EventHandler<GeoPosition> MajorPositionChange;

        public event EventHandler PermissionStatusUpdated;

        public static GeoPosition SavedPosition
        {
            get
            {
                if (savedPosition == null)
                {
                    object saved = null;
                    Application.Current?.Properties.TryGetValue(SavedPositionKey, out saved);
                    // A missing entry passes null to the GeoPosition constructor; the result is
                    // cached either way, so the store is read only once.
                    savedPosition = new GeoPosition(saved as string);
                }
                return savedPosition;
            }
            private set
            {
                savedPosition = value;
                var application = Application.Current;
                if (application != null)
                {
                    // Stored as a semicolon-separated string, which is the form the getter hands
                    // to the GeoPosition constructor.
                    application.Properties[SavedPositionKey] = value.ToSemiColonSepString();
                    application.SavePropertiesAsync();
                }
            }
        }

        public static bool IsValidLocation(double latitude, double longitude)
        {
            // Rejects NaN, out-of-range coordinates and the exact point 0,0. For example, 91,10
            // and 0,0 are invalid, while 0,10 is valid.
            return !double.IsNaN(latitude) && !double.IsNaN(longitude)
                && Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180
                && (latitude != 0 || longitude != 0);
        }

        public static bool IsValidLocation(GeoPosition position)
        {
            return position != null && IsValidLocation(position.Latitude, position.Longitude);
        }

        public static bool IsValidLocation(Position position)
        {
            return position != null && IsValidLocation(position.Latitude, position.Longitude);
        }

        public async Task<GeoPosition> GetLocation()
        {
            bool granted = await PermissionUtil.CheckPermission(Permission.Location);
            if (granted != permissionGranted)
            {
                permissionGranted = granted;
                PermissionStatusUpdated?.Invoke(this, EventArgs.Empty);
            }
            if (!granted)
            {
                return null;
            }

            Position position;
            try
            {
                // Waits at most five seconds. Only GeolocationException is caught and turned into
                // null; other exceptions reach the caller.
                position = await CrossGeolocator.Current.GetPositionAsync(Timeout);
            }
            catch (GeolocationException)
            {
                return null;
            }
            if (!IsValidLocation(position))
            {
                return null;
            }

            // The earlier position is read before the new one is saved, so the comparison is
            // against the last good fix.
            var previous = SavedPosition;
            var current = new GeoPosition(position.Latitude, position.Longitude);
            SavedPosition = current;
            // The distance is multiplied by 1000 and compared in meters. With the default 50, a
            // move of 0.06 gives 60 and is major, while 0.03 gives 30 and is minor. Having no
            // earlier fix also counts as major.
            if (!previous.IsAvailable || previous.GetDistanceTo(current.Latitude, current.Longitude) * 1000 > majorDistanceMeters)
            {
                MajorPositionChange?.Invoke(this, current);
            }
            else
            {
                MinorPositionChange?.Invoke(this, current);
            }
            return current;
        }

        public void StartMonitoring(double majorDistanceMeters)
        {
            // The distance is updated even when monitoring is already running; only the start of a
            // new timer is skipped.
            this.majorDistanceMeters = majorDistanceMeters;
            if (monitoring)
            {
                return;
            }
            monitoring = true;
            // The first fix starts at once instead of waiting for the first timer tick.
            // GetLocation and its events then run on a pool thread.
            Task.Run(GetLocation);
            Device.StartTimer(MonitoringInterval, () =>
            {
                if (monitoring)
                {
                    Task.Run(GetLocation);
                }
                // Returning false ends the timer at the first tick after StopMonitoring.
                return monitoring;
            });
        }

        public void StopMonitoring()
        {
            monitoring = false;
        }
    }
}
