/*
 * Builds the app's "more" menu as a table of sections for help, about, offline downloads, data
 * reload and log out, with a footer naming the signed-in user. The room download flow crosses
 * three handlers: a modal picker raises StartDownload with room ids, the handler closes it and
 * opens a progress popup, and that popup's Closed handler tears it down. A long press over the
 * footer area reads each Outbox.db3 file and uploads it. A lock-guarded counter tracks uploads in
 * flight so that one success message appears only when the last upload has finished.
 */
namespace FMApp.Common.Views
{
    using FMApp.Common.ViewModels;
    using FMApp.PreventiveMaintenance.Views;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using global::Common.Controls;
    using global::Common.Controls.Form;
    using global::Common.Controls.Form.Entries;
    using global::Common.DependencyServices;
    using global::Common.Extensions;
    using global::Common.Models;
    using global::Common.Utilities;
    using global::Common.ViewModels;
    using global::Common.Views;

    using FM.Common.Caching;

    using global::Xamarin.Forms;

    using MR.Gestures;

    internal class MorePage : TablePage
    {
        private MoreViewModel ViewModel;

        public MorePage()
        {
            BackgroundColor = CalbedexUtil.CalbedexBackgroundColor;
            this.ViewModel = new MoreViewModel();
            this.BindingContext = this.ViewModel;
            // Table margins are turned on only when running on Android.
            this.Table.HasMargin = Device.RuntimePlatform == Device.Android;
            // The long press is caught on the whole layout; ViewLongPressed decides whether it
            // landed on the footer.
            this.MainStackLayout.LongPressedCommand = new Command(this.ViewLongPressed);
        }

        /// <summary>
        /// Sections appear in the order they are added, so help/about comes first and log out comes
        /// last.
        /// </summary>
        protected override List<FormSection> GetListItems()
        {
            var sections = new List<FormSection>();
            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                                {
                                     new NavigateFormEntry {Label = L.T("Help"), Clicked = this.OpenHelp, CellAccessory=AccessoryType.None},
                                     new NavigateFormEntry {Label = L.T("About"), Clicked = this.AboutApp , CellAccessory=AccessoryType.None},
                                }
            });
            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                                {
                                    new NavigateFormEntry{Label = L.T("Fetch PM for offline use"), Clicked = this.OpenPreventitiveMaintenanceOffline, CellAccessory = AccessoryType.None},
                                    new NavigateFormEntry{Label = L.T("Fetch rooms for offline use"), Clicked = this.OpenRoomsOffline, CellAccessory = AccessoryType.None}
                                }
            });

            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                 {
                    new ButtonFormEntry{Value = L.T("Reload data"), TextColor = Color.Green, Clicked = this.RefreshCaches},
                 }
            });

            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                                {
                                    new ButtonFormEntry{Value = L.T("Log out"), TextColor = Color.Red, Clicked = this.LogOut}
                                }
            });

            return sections;
        }

        protected override void OnAppearing()
        {
            // string.Format fills the translated template with the display name first and the
            // customer name second.
            var footerText = string.Format(L.T("You are logged in as X on Y"), UserData.DisplayedName, UserData.CustomerName);
            // The email is added only for real accounts, not for the demo user.
            if (!UserData.IsDemoUser)
            {
                footerText += " (" + UserData.Email + ")";
            }

            // The footer is rebuilt each time the page appears, so it reflects the current user
            // data.
            this.TableFooterText = footerText;
        }

        private async void RefreshCaches()
        {
            // Caches are reloaded only if the user answers Yes.
            bool refresh = await DisplayAlert(L.T("Reload data"), L.T("Are you sure you wish to reload data? The data will be updated in the background, and will take a while."), L.T("Yes"), L.T("No"));
            if (refresh)
            {
                UserCache.Instance.RefreshCaches();
            }
        }

        private void LogOut()
        {
            // Version checking is stopped before the log out call.
            VersionCheckBase.Instance.Stop();
            VersionCheckBase.Instance.LogOut();
        }

        private void OpenHelp()
        {
            Utilities.OpenSupport();
        }

        private async void OpenPreventitiveMaintenanceOffline()
        {
            // The offline page opens only if the user confirms the download prompt.
            bool download = await DisplayAlert(L.T("Prepare project for offline use"), L.T("offline_mode_description") + "\n\n" + L.T("offline_mode_warning"), L.T("Download"), L.T("Cancel"));
            if (download)
            {
                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new OfflinePage()));
            }
        }

        private void OpenRoomsOffline()
        {
            var page = new RoomOfflinePage();
            // The page subscribes before pushing the picker so the event is caught, and the
            // handler later detaches itself.
            page.StartDownload += this.Page_StartDownload;
            this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
        }

        private async void Page_StartDownload(object sender, System.Collections.Generic.List<int> ids)
        {
            // The picker is closed and unsubscribed before the empty check, so cancelling with no
            // rooms still cleans up.
            await this.Navigation.PopModalAsyncFixed();

            (sender as RoomOfflinePage).StartDownload -= this.Page_StartDownload;
            if (ids.Count == 0)
            {
                return;
            }

            // The chosen room ids go to the download view model, which the activity popup
            // displays.
            var viewmodel = new RoomOfflineDownloadViewModel(ids);
            var page = new ActivityPopupPage(viewmodel);
            page.Closed += this.OfflineDownloadClosed;
            this.Navigation.PushPopupAsyncFixed(page);
        }

        private void OfflineDownloadClosed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            (sender as ActivityPopupPage).Closed -= this.OfflineDownloadClosed;
            // Every open popup is popped, not only the one that raised Closed.
            this.Navigation.PopAllPopupAsyncFixed();
        }

        private async void AboutApp()
        {
            string content = L.T("App version") + ": " + VersionCheckBase.AppVersion;
            await this.DisplayAlert(L.T("About"), content, L.T("OK"));
        }

        private void ViewLongPressed(object obj)
        {
            try
            {
                var pos = (LongPressEventArgs)obj;
                // A touch counts as a footer tap only if it lies in the bottom 45 units of the
                // view; with a height of 600, Y must be above 555.
                if (pos.Touches.Any() && pos.Touches.First().Y > (pos.ViewPosition.Height - 45))
                {
                    this.HandleFooterTapped();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast of the argument, is reported rather than
                // left to escape the command.
                CalbedexUtil.ReportError(ex);
            }
        }

        private async void HandleFooterTapped()
        {
            // The notice is awaited, so the file search starts only after the user dismisses it.
            await DisplayAlert("Outbox files will now be sent to Calbedex server.", null, "OK");

            // File names must match "Outbox.db3" exactly, and the search starts from the parent
            // directory of the root folder path.
            string[] filenames = new string[] { "Outbox.db3" };
            IFileSystem fileSystem = DependencyService.Get<IFileSystem>();
            string folder = Path.GetDirectoryName(fileSystem.RootFolderPath);

            foreach (var path in fileSystem.GetDirectoryFiles(folder, true))
            {
                string name = Path.GetFileName(path);
                if (filenames.Contains(name))
                {
                    byte[] bytes = fileSystem.ReadAllBytes(path);

                    this.UploadFileToServer(name, bytes);
                }
            }
        }

        //Number of files being uploaded concurrently.
        private int uploadCount = 0;

        //Lock for uploadCount
        private object uploadCountLock = new object();

        /// <summary>
        /// The counter is raised before the upload begins, so a finished upload cannot drop it to
        /// zero while another is still being started. With two files, the count goes to 2, then 1
        /// after the first success, then 0 after the second, which shows the message once.
        /// </summary>
        private void UploadFileToServer(string fileName, byte[] fileBytes)
        {
            IncrementFileUploadCount();
            try
            {
                // The first callback handles failure and shows the exception message; the second
                // handles success and lowers the count.
                FM.Service.WS.S.BeginBackupFile(fileName, fileBytes, (ex, hashXml) =>
                {
                    // Alerts are posted to the main thread because the service callbacks can
                    // arrive on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(fileName + " failed to upload.", ex.Message, "OK");
                    });
                }, (result) =>
                {
                    int val = DecrementFileUploadCount();

                    if (val == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Outbox files successfully sent to Calbedex server!", null, "OK");
                        });
                    }
                });
            }
            catch
            {

            }
        }

        public void IncrementFileUploadCount()
        {
            // The lock keeps the count correct when uploads start while callbacks are lowering it.
            lock (this.uploadCountLock)
            {
                uploadCount++;
            }
        }

        public int DecrementFileUploadCount()
        {
            lock (this.uploadCountLock)
            {
                uploadCount--;

                // The value is returned inside the lock, so each caller sees the result of its own
                // decrement.
                return uploadCount;
            }
        }
    }
}
