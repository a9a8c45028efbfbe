/*
 * Stores boolean settings in the app's default shared preferences file, named from the package
 * name plus _preferences.
 */
using Android.Content;
using Common.DependencyServices;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.AppSettings_Android))]
namespace Common.Droid.DependencyServices
{
    public class AppSettings_Android : IAppSettings
    {
        /// <summary>
        /// Fetched anew on every access rather than held.
        /// </summary>
        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(Application.Context.PackageName + "_preferences", FileCreationMode.Private);

        public bool GetBool(string key, bool defaultValue)
        {
            return Preferences.GetBoolean(key, defaultValue);
        }

        public void SetBool(string key, bool value)
        {
            // Apply updates the in-memory values at once and writes to disk in the background.
            Preferences.Edit().PutBoolean(key, value).Apply();
        }
    }
}
