/*
 * Android side of the permission service. It maps the shared Permission values to Android manifest
 * permission names, checks and requests them through the current ExtentedFormsAppCompatActivity,
 * and opens system settings screens. Network is always treated as granted, and Notification is
 * read from the app's notification setting rather than from a runtime permission. A Location
 * request is refused up front while the GPS provider is off.
 */
using System;
using System.Threading.Tasks;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Common.DependencyServices;
using Common.Droid.Controls;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Service = Common.DependencyServices.Service;

namespace Common.Droid.DependencyServices
{
    public class CheckPermissionService_Android : ICheckPermissionService
    {
        /// <summary>
        /// Each shared permission maps to a pair of manifest permissions that are checked or
        /// requested together; values with no mapping yield an empty array.
        /// </summary>
        private string[] GetAndroidPermissionNames(Permission permission)
        {
            switch (permission)
            {
                case Permission.Camera:
                    return new[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.Flashlight };
                case Permission.Location:
                    return new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                case Permission.Storage:
                    return new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage };
                default:
                    return new string[] { };
            }
        }

        /// <summary>
        /// Only Location is supported: it reports whether the GPS provider is enabled, treating a
        /// SecurityException as disabled; every other service gives false.
        /// </summary>
        public bool CheckIfServiceEnabled(Service service)
        {
            switch (service)
            {
                case Service.Location:
                    var lm = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                    try
                    {
                        return lm.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);
                    }
                    catch (Java.Lang.SecurityException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Nothing here awaits, so the returned task has already completed.
        /// </summary>
        public async Task<bool> CheckPermission(Permission permission)
        {
            switch (permission)
            {
                case Permission.Network:
                    return true;
                case Permission.Notification:
                    var notificationManagerCompat = NotificationManagerCompat.From(Android.App.Application.Context);
                    // A null manager and a disabled notification setting both count as not
                    // granted.
                    return notificationManagerCompat?.AreNotificationsEnabled() ?? false;
                default:
                    // All other permissions rely on Forms.Context being an
                    // ExtentedFormsAppCompatActivity, which checks the mapped names.
                    var activity = Forms.Context as ExtentedFormsAppCompatActivity;
                    return activity.IsGranted(GetAndroidPermissionNames(permission));
            }
        }

        public async Task<bool> RequestPermission(Permission permission)
        {
            switch (permission)
            {
                case Permission.Network:
                    return true;
                // Notification has no runtime prompt here, so a request reports success without
                // checking the setting.
                case Permission.Notification:
                    return true;
                default:
                    // With GPS off no prompt is shown; the caller can then send the user to
                    // OpenLocationSettings.
                    if (permission == Permission.Location && !CheckIfServiceEnabled(Service.Location))
                    {
                        return false;
                    }

                    return await RequestPermissions(GetAndroidPermissionNames(permission));
            }
        }

        private async Task<bool> RequestPermissions(string[] permissions)
        {
            var activity = Forms.Context as ExtentedFormsAppCompatActivity;
            return await activity.RequestPermissionsAsync(permissions);
        }

        public void OpenPermissionSettings()
        {
            // Opens this package's details page in system settings, where permissions can be
            // changed; the flags keep that screen out of history and recents and start it in a new
            // task.
            var intent = new Android.Content.Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Android.Content.Intent.CategoryDefault);
            intent.SetData(Android.Net.Uri.Parse("package:" + Forms.Context.PackageName));
            intent.AddFlags(Android.Content.ActivityFlags.NoHistory);
            intent.AddFlags(Android.Content.ActivityFlags.ExcludeFromRecents);
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            Forms.Context.StartActivity(intent);
        }

        public void OpenLocationSettings()
        {
            Forms.Context.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
