/*
 * Boots the app and decides which root page is shown. The constructor wires up analytics, crash
 * and error reporting, the version check, push handling and migration. It then opens the module
 * tabs for a logged-in user who has modules, and otherwise the customer selection page. Navigation
 * runs from customer selection to login (built-in or external) to the module tabs, with each
 * completion handler removing itself after it fires. App links come from the static AppLinkURL or
 * from push data, wait in CurrentAppLink, are handed to the tabs page and are then cleared.
 * Lifecycle and connectivity hooks reload config, start or stop the version check, clear the iOS
 * cache on request and flush queued offline actions.
 */
using System;
using System.Collections.Generic;
using FM;
using FM.Common.Models;
using FM.Service;
using Xamarin.Forms;
using System.Threading.Tasks;
using Common.Utilities;
using FMApp.Common.Views;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.IO;
using FM.PreventiveMaintenance.Caching;
using FM.Assets.Caching;
using FM.Measurements.Caching;
using Common.Controls;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using FMApp.Common.Helpers;
using Common.Caching.Synchronization;
using Common.Caching;
using Common.Models;
using FM.Common.Helpers;
using Common.DependencyServices;
using System.IO.Compression;
using FM.Common;
using FM.Common.ViewModels;
using FM.Common.Caching;
using Common.ViewModels;
using FM.Common.Views;
using static Common.Utilities.VersionCheckBase;

namespace FMApp
{
    public partial class App : Application
    {
        public static string Title = "CalbedexFM";

        /// <summary>
        /// Key of a boolean in the platform app settings. When it is true on iOS, the next start or
        /// resume logs out and clears the caches, then sets the flag back to false.
        /// </summary>
        private const string CLEAR_CACHE_KEY = "clear_cache_settings_bundle";

        /// <summary>
        /// Set to the moment the constructor runs.
        /// </summary>
        public static DateTime TimeStamp;
        /// <summary>
        /// Raw app link waiting to be handled. AppLinkHandler parses it and sets it to null once a
        /// link was parsed, so the same URL is not handled twice.
        /// </summary>
        public static string AppLinkURL;

        #region Initialization

        /// <summary>
        /// Parsed link waiting to be shown. GetMainPage and ShowModulesTabbedPage pass it to each
        /// new ModulesTabbedPage, and AppLinkCleanUp clears it after the handoff.
        /// </summary>
        static AppLink CurrentAppLink;

        public App()
        {
            FMUtilities.SetFMAndHelpDeskSpecificSettings();

            Analytics.Initialize("UA-XXXXXXXXX-X", "air.com.calbedex.daluxfm", "CalbedexFM", VersionCheckBase.VersionNumber);

            var crashReportingStarted = CrashReporting.Start(FMUtilities.GetAppSecret(FMUtilities.AppType.FM));

            App.TimeStamp = DateTime.Now;

            // Must initialize the app rater
            CalbedexUtil.AppRater = new FMAppRater();
            // Records this launch for the rating logic that OnStart later queries through
            // ShouldShowRatingPopup.
            CalbedexUtil.AppRater.AppLaunched();
            // Every reported error now goes through ReportErrorFunction, which counts a crash for
            // the rater and posts the text to the server.
            CalbedexUtil.ReportErrorFunction = ReportErrorFunction;

            // Loads the stored settings before IsLoggedIn, EndPoint and Email are read further
            // down.
            UserData.LoadSettings();

            // Instance resolves through the static import of VersionCheckBase, so it is the same
            // object that OnStart, OnSleep, OnResume and Dispose use.
            Instance = new FM.Service.VersionCheck(AppIdentifierEnum.FM) { VersionURL = ServerSetting.Apply("http://accounts.fmapp.example/fmopgaverversions.xml") };

            // A logout requested by the version check runs this App's LogOut, which replaces the
            // root page with customer selection.
            Instance.LogOut = LogOut;
            Instance.AppStoreURL = GetAppStoreURL();
            LanguageUtilities.LoadLanguage();
            global::Common.Models.PhotoFileConfiguration.QuadraticPhotoSideLength = 2048;
            // A login completed inside the service layer leads straight to the module tabs.
            WS.LoginCompletedHandler = ShowMainPage;
            PushNotifications.NotificationReceived = PushNotifications_NotificationReceived;

            // Runs before the login state is inspected, so any migration is finished first.
            VersionMigration.Run();

            if (UserData.IsLoggedIn)
            {
                // ReloadConfig is async void, so the constructor does not wait; the config is
                // applied whenever the fetch returns.
                ReloadConfig();

                // Needed for offline usage.
                WS.EndPoint = UserData.EndPoint;
                // Selects the per-user cache keyed by email and customer ID, which the module
                // count check below reads.
                UserCache.SetUser(UserData.Email, WS.CustomerID);

                // A user with zero modules has nothing to show in the tabs. The login is dropped
                // and customer selection is set synchronously, because this code is still running
                // inside the constructor.
                if (UserCache.Instance.Settings.ModuleCount == 0)
                {
                    UserData.LogOut();
                    ShowSelectCustomerPage(false);
                }
                else
                {
                    // Try to start the application.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Runs only when online. UserRightsFailed logs out only for the
                        // wrong-password message.
                        UserCache.Instance.CheckUserPermissions(UserRightsFailed);
                    }
                    // The main page is shown before the cache finishes initializing on a
                    // background task. Faults from that task go to ReportError.
                    MainPage = GetMainPage();
                    Task.Run(
                        () =>
                        {
                            UserCache.Instance.Initialize();
                        })
                        .ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            else
            {
                // The user is not logged in, so the app starts at customer selection.
                MainPage = new ExtendedNavigationPage(new SelectCustomerPage(GetSelectCustomerViewModel()));
                ShowSelectCustomerPage(false);
            }

            // From here on, every time the connection comes back, queued offline actions are sent.
            CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;
        }

        /// <summary>
        /// A null config leaves the current settings unchanged.
        /// </summary>
        private async void ReloadConfig()
        {
            Config config = await ConfigService.Instance.GetConfig();
            if (config != null)
            {
                ConfigService.Instance.ApplyConfig(config);
            }
        }

        /// <summary>
        /// Only an exact match on the message text triggers a logout. Other failures, and the
        /// XElement, are ignored.
        /// </summary>
        private void UserRightsFailed(Exception e, XElement xElement)
        {
            if(e.Message == "Unknown user: Wrong password")
            {
                LogOut();
            }
        }

        /// <summary>
        /// Error report layout, traced: lines for e-mail, customer ID, version and breadcrumbs,
        /// then the error text, joined with newlines. For example, "E-mail: a@b\nCustomerID:
        /// 7\n…\nBoom".
        /// </summary>
        private void ReportErrorFunction(string error)
        {
            CalbedexUtil.AppRater.AppCrashed();

            // Also report the error to the server
            try
            {
                var errors = new List<string>
                {
                    "E-mail: " + UserData.Email,
                    "CustomerID: " + WS.CustomerID,
                    "Version: " + VersionCheckBase.AppVersion,
                    "Breadcrumb: " + BreadcrumbUtilities.BreadcrumbsString,
                };

                errors.Add(error);

                // Both callbacks are empty and any exception is swallowed, so reporting an error
                // never throws back into the caller.
                WS.S.BeginLogClientError(String.Join("\n", errors), (e, xe) => { }, (s) => { });
            }
            catch (Exception) { }
        }

        #endregion Initialization

        #region Connectivity
        /// <summary>
        /// Reacts only when the connection returns; losing the connection does nothing here.
        /// </summary>
        private void ConnectivityChanged(object sender, ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Process enqueued actions in backgorund.
                Outbox<WorkOrderAction>.Instance.Fire();
                Outbox<HelpDeskAction>.Instance.Fire();
                Outbox<TicketAction>.Instance.Fire();
                Outbox<AssetAction>.Instance.Fire();
                Outbox<MeasurementAction>.Instance.Fire();
                Outbox<BuildingAction>.Instance.Fire();
                Outbox<RoomAction>.Instance.Fire();

                // Image uploading should not run in background task since not finishing on IOS causes app to crash.
                Outbox<ImageRegistrationAction>.Instance.Fire(true);
            }
        }
        #endregion Connectivity

        #region Login/Logout

        /// <summary>
        /// Order matters here. The tabs page is disposed while it is still MainPage, then the
        /// caches and user data are cleared. The customer selection page is queued on the main
        /// thread, so LogOut can be called from background callbacks such as the version check.
        /// </summary>
        public void LogOut()
        {
            // Dispose the ModulesTabbedPage if it exists
            (Application.Current.MainPage as ModulesTabbedPage)?.Dispose();

            // Clear caches in UserCache and model
            UserCache.LogOut();
            UserData.LogOut();

            Device.BeginInvokeOnMainThread(
                () =>
                {
                    Application.Current.MainPage = new ExtendedNavigationPage(new SelectCustomerPage(GetSelectCustomerViewModel()));
                });
        }

        /// <summary>
        /// The handler removes itself on the first CustomerLoaded, so each view model opens the
        /// login page only once.
        /// </summary>
        SelectCustomerViewModel GetSelectCustomerViewModel()
        {
            SelectCustomerViewModel selectCustomerViewModel = new SelectCustomerViewModel();
            EventHandler completeHandler = null;
            completeHandler = (s, e) =>
            {
                selectCustomerViewModel.CustomerLoaded -= completeHandler;
                ShowLoginPage();
            };
            selectCustomerViewModel.CustomerLoaded += completeHandler;

            return selectCustomerViewModel;
        }

        LoginViewModel GetLoginViewModel()
        {
            LoginViewModel loginViewModel = new LoginViewModel();
            EventHandler completeHandler = null;
            // After the login, a pending link is processed. ShowMainPage only queues the page
            // change, so AppLinkHandler still sees the login page as MainPage. A pending link then
            // takes the OpenAppLinkInAssociatedProject path if UserData reports the user as logged
            // in.
            completeHandler = (s, e) =>
            {
                loginViewModel.LoginComplete -= completeHandler;

                ShowMainPage();
                //Common-helper class to handle applinks. Common for IOS/Android.
                AppLinkHandler();
            };
            loginViewModel.LoginComplete += completeHandler;
            // This handler stays attached, and each click queues a fresh customer selection page.
            loginViewModel.ChangeCustomerClicked += (s, e) =>
            {
                ShowSelectCustomerPage(true);
            };
            return loginViewModel;
        }

        /// <summary>
        /// Pass false only when already on the UI thread, as the constructor does.
        /// </summary>
        public void ShowSelectCustomerPage(bool invokeOnMainThread)
        {
            if (invokeOnMainThread)
            {
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        Application.Current.MainPage = new ExtendedNavigationPage(new SelectCustomerPage(GetSelectCustomerViewModel()));
                    });
            }
            else
            {
                Application.Current.MainPage = new ExtendedNavigationPage(new SelectCustomerPage(GetSelectCustomerViewModel()));
            }
        }

        /// <summary>
        /// The choice between the external login and the built-in one is made when the queued
        /// action runs. Only the external login page is wrapped in a navigation page.
        /// </summary>
        public void ShowLoginPage()
        {
            Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        if (FM.Common.Models.DaluxFmSettings.Instance.HasExternalLogin)
                        {
                            Application.Current.MainPage = new ExtendedNavigationPage(new SSOLoginPage(GetSSOLoginViewModel()));
                        }
                        else
                        {
                            Application.Current.MainPage = new global::Common.Views.LoginPage(GetLoginViewModel());
                        }
                    });
        }

        /// <summary>
        /// Uses the same self-removing completion handler as the built-in login, but does not
        /// handle app links after an external login.
        /// </summary>
        SSOLoginViewModel GetSSOLoginViewModel()
        {
            SSOLoginViewModel loginViewModel = new SSOLoginViewModel();

            EventHandler completeHandler = null;
            completeHandler = (s, e) =>
            {
                loginViewModel.LoginComplete -= completeHandler;

                ShowMainPage();
            };
            loginViewModel.LoginComplete += completeHandler;
            loginViewModel.ChangeCustomerClicked += (s, e) =>
            {
                ShowSelectCustomerPage(true);
            };

            return loginViewModel;
        }

        /// <summary>
        /// Static, so it can also be assigned to WS.LoginCompletedHandler in the constructor.
        /// </summary>
        public static void ShowMainPage()
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    Application.Current.MainPage = GetMainPage();
                });
        }

        /// <summary>
        /// Location lookup and push setup start without being awaited. The tabs page gets whatever
        /// CurrentAppLink is pending at this moment.
        /// </summary>
        static Page GetMainPage()
        {
            // Location may not necessarily be updated when the user logs in to the app.
            // It could just be an update of the access token on logging back in.
            Task.Run(() => LocationHelper.Instance.GetLocation());
            SetNotification();

            return new ModulesTabbedPage(null, CurrentAppLink);
        }

        /// <summary>
        /// The flag is set to true just before the test, so the start attempt is the path taken. A
        /// failed start turns the flag back off.
        /// </summary>
        static async Task SetNotification()
        {
            FMPushNotifications.NotificationsEnabled = true;
            if (FMPushNotifications.NotificationsEnabled)
            {
                if (!await FMPushNotifications.TryStartingNotifications())
                {
                    FMPushNotifications.NotificationsEnabled = false;
                }
            }
            else
            {
                FMPushNotifications.Stop();
            }
        }

        #endregion Login/Logout

        #region Life cycle

        /// <summary>
        /// Central Dispose method for releasing and disposing objects in App.
        /// </summary>
        public void Dispose()
        {

            // Drops the delegates that point back into this App, so the static services stop
            // calling into it.
            PushNotifications.NotificationReceived = null;
            if (VersionCheckBase.Instance?.LogOut != null)
            {
                VersionCheckBase.Instance.LogOut = null;
            }
        }


        /// <summary>
        /// Falls back to a generic address on platforms not listed. The version check uses the
        /// result to point the user to an update.
        /// </summary>
        private string GetAppStoreURL()
        {
            var appStoreURL = "http://fmapp.example";
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    appStoreURL = "https://play.google.com/store/apps/details?id=air.com.calbedex.daluxfm";
                    break;

                case Device.iOS:
                    appStoreURL = "itms-apps://itunes.apple.com/dk/app/fm-opgaver/idYOUR_APP_STORE_ID?mt=8&uo=4";
                    break;

                case Device.UWP:
                    appStoreURL = "https://www.microsoft.com/en-us/store/apps/fm-opgaver/YOUR_STORE_ID";
                    break;
            }

            return appStoreURL;
        }

        protected override void OnStart()
        {
            // Get latest config from server
            ReloadConfig();

            // Broadcast that app is alive - handle version update logic.
            VersionCheckBase.Instance.Start();

            // Runs before the IsLoggedIn test, so when it logs the user out, the pending app link
            // is not handled here.
            ClearOfflineCacheIfRequestedByUseriOS();

            // Check for app store rating possibility - for starting users.
            CalbedexUtil.AppRater.ShouldShowRatingPopup();

            if (UserData.IsLoggedIn)
            {
                AppLinkHandler(); //Common-helper class to handle applinks. Common for IOS/Android.
            }
        }

        /// <summary>
        /// While the app is in the background, the version check is stopped and any pending link is
        /// forgotten.
        /// </summary>
        protected override void OnSleep()
        {
            Instance.Stop();

            AppLinkCleanUp();
        }

        protected override void OnResume()
        {
            // Get latest config from server
            ReloadConfig();

            // Broadcast that app is alive - handle version update logic.
            Instance.Start();

            ClearOfflineCacheIfRequestedByUseriOS();

            // Unlike OnStart, this runs whether or not the user is logged in. A pending link while
            // logged out leads to the login alert.
            AppLinkHandler();
        }

        /// <summary>
        /// Returns without doing anything off iOS or when the flag is false.
        /// </summary>
        public static void ClearOfflineCacheIfRequestedByUseriOS()
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            var hasCacheClearingBeenRequested = DependencyServiceFactory.AppSettings.GetBool(CLEAR_CACHE_KEY, false);

            if (!hasCacheClearingBeenRequested)
            {
                return;
            }

            // If LogOut throws, ClearCaches is skipped, and either error is ignored. The flag is
            // reset afterwards in every case, so one request causes at most one clearing attempt.
            try
            {
                (Application.Current as App).LogOut();
                UserCache.Instance.ClearCaches();
            }
            catch (Exception)
            {
            }

            DependencyServiceFactory.AppSettings.SetBool(CLEAR_CACHE_KEY, false);
        }

        /// <summary>
        /// Removes the legacy cache: the b3d, DataCache and TileCache folders, any root folder
        /// holding a Tiles subfolder, and the files and folders found by GetRealmPaths. Files are
        /// deleted before folders. A failed deletion is reported with its path and the loop
        /// continues.
        /// </summary>
        static void DeleteOldCache()
        {
            try
            {
                var toDeletePaths = new List<string>();
                var fileDeletePaths = new List<string>();

                var fs = DependencyServiceFactory.FileSystem;

                if (!fs.DirectoryExists(fs.CacheFolderPath))
                {
                    return;
                }

                // The 3 dirs in the root shown below
                var b3dCacheFolderPath = Path.Combine(fs.CacheFolderPath, "b3d");
                var dataCacheFolderPath = Path.Combine(fs.CacheFolderPath, "DataCache");
                var tileCacheFolderPath = Path.Combine(fs.CacheFolderPath, "TileCache");

                var tilesPaths = GetTilesPaths();

                var realmPaths = GetRealmPaths();
                var realmDbs = realmPaths.dbs;
                var realmDirs = realmPaths.realmDirs;

                toDeletePaths.Add(b3dCacheFolderPath);
                toDeletePaths.Add(dataCacheFolderPath);
                toDeletePaths.Add(tileCacheFolderPath);
                toDeletePaths.AddRange(tilesPaths);
                toDeletePaths.AddRange(realmDirs);

                fileDeletePaths.AddRange(realmDbs);

                foreach (var filePath in fileDeletePaths)
                {
                    try
                    {
                        if (fs.FileExists(filePath))
                        {
                            fs.DeleteFile(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "FilePath: " + filePath);
                    }
                }

                foreach (var path in toDeletePaths)
                {
                    try
                    {
                        if (fs.DirectoryExists(path))
                        {
                            fs.DeleteDirectory(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "DirectoryPath: " + path);
                    }
                }
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, "Migration: DeleteOldCache failed");
            }
        }


        /// <summary>
        /// A root folder counts when it contains a Tiles subfolder. A failure while listing the
        /// root returns an empty list.
        /// </summary>
        static List<string> GetTilesPaths()
        {

            var fs = DependencyServiceFactory.FileSystem;
            var tileCachePaths = new List<string>();
            try
            {
                var subDirsInCacheFolderPath = System.IO.Directory.GetDirectories(fs.CacheFolderPath);

                tileCachePaths = subDirsInCacheFolderPath.Where(subDirPath =>
                {
                    try
                    {
                        return System.IO.Directory.Exists(Path.Combine(subDirPath, "Tiles"));
                    }
                    catch { }

                    return false;
                }).ToList();
            }
            catch (Exception) { }

            return tileCachePaths;
        }

        /// <summary>
        /// For each root file ending in "_Project", collects every root file and folder whose path
        /// contains that file name. Example: "A_Project" yields itself, "A_Project.x" and a folder
        /// "A_Project_y". An error returns whatever was collected so far.
        /// </summary>
        static (List<string> dbs, List<string> realmDirs) GetRealmPaths()
        {
            var fs = DependencyServiceFactory.FileSystem;

            List<string> realmDirs = new List<string>();
            List<string> realmDbs = new List<string>();

            try
            {
                var allFilePaths = fs.GetDirectoryFiles(fs.CacheFolderPath);

                var realmDbPaths = allFilePaths.Where((x) => x.EndsWith("_Project"));
                foreach (var realmDbPath in realmDbPaths)
                {
                    var realmDbFileName = Path.GetFileName(realmDbPath);
                    if (!string.IsNullOrWhiteSpace(realmDbFileName))
                    {
                        var realmDbFilePaths = fs.GetDirectoryFiles(fs.CacheFolderPath).Where((x) => x.Contains(realmDbFileName));
                        var realmDirPaths = fs.GetDirectories(fs.CacheFolderPath).Where((x) => x.Contains(realmDbFileName));


                        realmDbs.AddRange(realmDbFilePaths);
                        realmDirs.AddRange(realmDirPaths);
                    }
                }
            }
            catch (Exception)
            {
            }

            return (realmDbs, realmDirs);
        }
        #endregion Life cycle

        #region Push Notifications

        /// <summary>
        /// Push data is turned into a link and handled like a pushed link, which takes priority
        /// over AppLinkURL.
        /// </summary>
        private void PushNotifications_NotificationReceived(Dictionary<string, string> notificationData)
        {
            var appLink = AppLink.CreateFromNotificationData(notificationData);
            AppLinkHandler(appLink);
        }
        #endregion Push Notifications

        #region AppLink
        /// <summary>
        /// The entry point for handling app links.
        /// Parses the AppLinkURL and tries to display either inside an opened Module or an overlay.
        /// </summary>
        /// <remarks>
        /// This is an entry point in app lifecycle: OpenURL->AppLinkHandler->OpenModulesTabbedpage->ExtendedTabbedPage.OnCurrentPageChanged->CheckApplinks->Module.AppLinkHandler.
        /// 1. This method gets invalid linkURl and calls to pass appLink object to Tabbedpage.
        /// 2. Upon change of page in the tabbedpage, the correct module gets opened and AppLinkHandler of that module is called.
        /// 3. The correct module handels the app link to show the correct detailspage or overlay.
        /// </remarks>
        /// <param name="pushAppLink"> notification object used by second launch (if app is already running</param>
        public void AppLinkHandler(AppLink pushAppLink = null)
        {
            // A pushed link wins; otherwise AppLinkURL is parsed. A null result leaves all state
            // as it is.
            var appLink = pushAppLink ?? AppLink.CreateFromURL(AppLinkURL);

            if (appLink == null)
                return;

            // The URL is cleared so it is not parsed again. CurrentAppLink keeps the link for the
            // tabs page or for after login.
            AppLinkURL = null;
            CurrentAppLink = appLink;
            var modulesTabbedPage = Application.Current.MainPage as ModulesTabbedPage;

            // Three paths. With the tabs showing and a logged-in user, the link is handed over and
            // cleared. When logged in without the tabs, the tabs are rebuilt with CurrentAppLink.
            // Otherwise an alert is shown, and CurrentAppLink stays so GetMainPage passes it on
            // after login.
            if (modulesTabbedPage != null && UserData.IsLoggedIn)
            {
                modulesTabbedPage.HandleApplinkDelayed(appLink);
                AppLinkCleanUp();
            }
            else if (UserData.IsLoggedIn)
            {
                OpenAppLinkInAssociatedProject();
            }
            else
            {
                ShowAppLinkLoginAlert();
            }
        }

        /// <summary>
        /// Closes any open ModulesTabbedPage and attempts to show a new one in the correct project.
        /// </summary>
        /// <param name="appLink">AppLink to open with new page.</param>
        public void OpenAppLinkInAssociatedProject(AppLink appLink = null)
        {
            // A null argument keeps the CurrentAppLink already pending.
            if (appLink != null)
                CurrentAppLink = appLink;

            // Close currently open ModulesTabbedPage so the "MainPage" will become the login- OR project selection page
            // NOTE: if ModulesTabbedPage isn't closed, OpenAppLinkInAssociatedProject will put us in a weird state
            (Application.Current.MainPage as ModulesTabbedPage)?.Dispose();
            TryShowModulesTabbedPage();
        }

        private void TryShowModulesTabbedPage(bool runOnMainThread = true)
        {
            ShowModulesTabbedPage(runOnMainThread);
        }
        
        private void ShowModulesTabbedPage(bool runOnMainThread = true)
        {
            // The page is built on the calling thread and captures CurrentAppLink now, before
            // AppLinkCleanUp clears it below. Only the assignment to MainPage is deferred to the
            // main thread.
            var modulesTabbedPage = new ModulesTabbedPage(null, CurrentAppLink);
            Action action = () => { MainPage = modulesTabbedPage; };
            if (runOnMainThread)
                Device.BeginInvokeOnMainThread(action);
            else
                action();

            AppLinkCleanUp();

            // Location may not necessarily be updated when the user logs in to the app.
            // It could just be an update of the access token on logging back in.
            // So try to get it now after the modules have loaded. It can take some seconds due to aquiring satellite location.
            Task.Run(() => LocationHelper.Instance.GetLocation());
        }

        /// <summary>
        /// Ensures an applink does not stay in application memory.
        /// </summary>
        private void AppLinkCleanUp()
        {
            AppLinkURL = null;
            CurrentAppLink = null;
        }

        void ShowAppLinkLoginAlert()
        {
            var message = L.T("You must log in before you can continue.");
            // Uses a more specific message for links of type WorkOrderCompleted.
            if (CurrentAppLink?.Type == AppLinkTypeEnum.WorkOrderCompleted)
            {
                message = L.T("You must log in before the ticket can be opened.");
            }

            // Waits 1000 ms on Android and 250 ms elsewhere, then shows the alert on the main
            // thread. Nothing is shown if MainPage is null.
            Task.Delay(Device.RuntimePlatform == Device.Android ? 1000 : 250).ContinueWith((t) =>
            {
                Device.BeginInvokeOnMainThread(
                () => MainPage?.DisplayAlert(L.T("Log in"), message, L.T("OK")));
            });
        }
        #endregion AppLink


    }
}
