/*
 * Downloads an XML list of app versions, finds this platform's entry and compares the running
 * version with the entry's minimum and current numbers. The outcome goes to LatestResult, which
 * CanLogin reads. Below the minimum, the user is logged out and told to update. Below current, an
 * update prompt is shown once. Start and ForceCheck both turn alerts on and run the check, while
 * Stop only stops alerts and does not cancel a check that is already running.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Common.Utilities
{
    // The version list: <versions><version platform="Android" current="3.4.0" minimum="3.0.0" />...</versions>
    public abstract class VersionCheckBase
    {
        public static VersionCheckBase Instance { get; set; }

        public static string VersionNumber
        {
            get
            {
                // The version is read from the assembly of the running Application subclass when
                // there is one, and otherwise from this library's assembly.
                var assembly = Application.Current?.GetType().Assembly ?? typeof(VersionCheckBase).Assembly;
                var version = assembly.GetName().Version ?? new Version(0, 0, 0);
                return version.ToString(3);
            }
        }

        public static string VersionPrefix => Device.RuntimePlatform;

        public static string AppVersion => VersionPrefix + " " + VersionNumber;

        public string VersionURL { get; set; }

        public string AppStoreURL { get; set; }

        public Action LogOut { get; set; }

        /// <summary>
        /// Stays NotRun until a check finds this platform's entry. CanLogin is true for every
        /// result except VersionUnsupported, NotRun included.
        /// </summary>
        public VersionCheckResult LatestResult { get; protected set; } = VersionCheckResult.NotRun;

        public bool ShowAvailableUpdates { get; set; } = true;

        public bool CanLogin => LatestResult != VersionCheckResult.VersionUnsupported;

        bool running;

        public void Start()
        {
            running = true;
            PerformCheck();
        }

        public void Stop()
        {
            running = false;
        }

        public void ForceCheck()
        {
            running = true;
            PerformCheck();
        }

        /// <summary>
        /// Any failure, such as a network error or bad XML, is swallowed and leaves LatestResult as
        /// it was. A list without an entry for this platform does the same.
        /// </summary>
        protected virtual async void PerformCheck()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var list = XElement.Parse(await client.GetStringAsync(VersionURL));
                    var entry = list.Elements("version").FirstOrDefault(x => (string)x.Attribute("platform") == VersionPrefix);
                    if (entry == null)
                    {
                        return;
                    }
                    // The minimum is checked first, so a version below both minimum and current
                    // counts as unsupported. A missing attribute never counts as newer.
                    if (IsVersionV1LessThanV2(VersionNumber, (string)entry.Attribute("minimum")))
                    {
                        LatestResult = VersionCheckResult.VersionUnsupported;
                        ShowUpdateRequired(null);
                    }
                    else if (IsVersionV1LessThanV2(VersionNumber, (string)entry.Attribute("current")))
                    {
                        LatestResult = VersionCheckResult.VersionSupportedButUpdateIsAvailable;
                        if (ShowAvailableUpdates)
                        {
                            ShowUpdateAvailable();
                        }
                    }
                    else
                    {
                        LatestResult = VersionCheckResult.IsCurrentVersion;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected void ShowUpdateAvailable()
        {
            // Cleared so that later checks stay quiet about optional updates until a caller sets
            // it again.
            ShowAvailableUpdates = false;
            ShowAlert(L.T("Update available"), L.T("A new version of the app is available."), L.T("Update"), L.T("Later"));
        }

        protected void ShowUpdateRequired(string message)
        {
            // The logout happens before the alert, and only while a user is logged in.
            if (Models.UserData.IsLoggedIn)
            {
                LogOut?.Invoke();
            }
            ShowAlert(L.T("Update required"), message ?? L.T("This version of the app is no longer supported. Please update the app."), L.T("Update"), null);
        }

        void ShowAlert(string title, string message, string update, string cancel)
        {
            // After Stop, results are still recorded but no alert is shown.
            if (!running)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                var page = CalbedexUtil.GetCurrentPage();
                if (page == null)
                {
                    return;
                }
                // A null cancel label is replaced by the localised "Cancel", so the dialog always
                // has two buttons. The result is true only when Update is pressed, and then
                // AppStoreURL opens if it is set.
                bool openStore = cancel == null
                    ? await page.DisplayAlert(title, message, update, L.T("Cancel"))
                    : await page.DisplayAlert(title, message, update, cancel);
                if (openStore && !string.IsNullOrEmpty(AppStoreURL))
                {
                    Device.OpenUri(new Uri(AppStoreURL));
                }
            });
        }

        public static bool IsVersionV1LessThanV2(string v1, string v2)
        {
            // An empty v2 gives nothing to compare against, so the result is false. An empty v1
            // with a non-empty v2 counts as older.
            if (string.IsNullOrEmpty(v2))
            {
                return false;
            }
            if (string.IsNullOrEmpty(v1))
            {
                return true;
            }
            var parts1 = v1.Split('.');
            var parts2 = v2.Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                // Missing parts count as 0, and parts that are not numbers parse to 0. For
                // example, "3.4" against "3.4.1" compares 0 with 1 and returns true.
                int.TryParse(i < parts1.Length ? parts1[i] : "0", out int a);
                int.TryParse(i < parts2.Length ? parts2[i] : "0", out int b);
                if (a != b)
                {
                    return a < b;
                }
            }
            return false;
        }
    }
}
