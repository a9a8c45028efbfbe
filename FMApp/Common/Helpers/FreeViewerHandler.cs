/*
 * Drives the offline model download for one BIM building. Start asks the loader whether the model
 * is ready and raises ModelReady; otherwise it asks the user to download. Accepting pushes a
 * download popup whose Closed and Succeeded events abort or finish the transfer, pop the popup and
 * raise DownloadClosed or DownloadSucceeded. Page and BIMBuildingBaseID must be set before Start,
 * because alerts and navigation go through Page.
 */
using Common.BimEngine;
using Common.BimEngine.Loader;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using FM.Service;
using FMApp.ViewModels.Popups;
using System;
using Xamarin.Forms;

namespace FMApp.Common.Helpers
{
    internal class FreeViewerHandler
    {
        /// <summary>
        /// The default -1, like any value of 0 or less, makes the model count as not ready, so
        /// Start goes straight to the download prompt.
        /// </summary>
        public int BIMBuildingBaseID { get; set; } = -1;

        public Page Page { get; set; }
        public EventHandler DownloadClosed;
        public EventHandler DownloadSucceeded;
        public EventHandler DownloadDeclined;
        public EventHandler UpdateDeclined;
        public EventHandler ModelReady;
        public EventHandler WillUpdateModel;

        /// <summary>
        /// Because this is async void, exceptions from the awaited alerts are not returned to the
        /// caller of Start.
        /// </summary>
        public async void Start() {
            // The lambda is given to the loader as its update-available callback. When called, it
            // switches to the main thread, offers the update, and then either starts the download
            // or raises UpdateDeclined.
            if (FreeViewerDataReady(() => Device.BeginInvokeOnMainThread(async () =>
            {
                var updateNow = await Page.DisplayAlert(L.T("Update available"), L.T("Do you want to download the updated model?"), L.T("Update"), L.T("Later"));
                if (updateNow)
                {
                    UpdateFreeViewerModel();
                }
                else
                {
                    UpdateDeclined?.Invoke(this, EventArgs.Empty);
                }
            }))) {
                ModelReady?.Invoke(this, EventArgs.Empty);
                return;
            }

            var start = await Page.DisplayAlert(L.T("Download model"), L.T("offline_mode_warning", "Large amounts of data will be downloaded, and it is recommended to use Wi-Fi during the data transfer."), L.T("Download"), L.T("Cancel"));
            if (start) {
                UpdateFreeViewerModel();
            } else {
                DownloadDeclined?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool FreeViewerDataReady(Action updateAvailable = null) {
            if (BIMBuildingBaseID <= 0) {
                return false;
            }

            return Loader.IsReady(WS.Bim, BIMBuildingBaseID, updateAvailable);
        }

        /// <summary>
        /// WillUpdateModel is raised on the main thread, before the popup is pushed.
        /// </summary>
        private void UpdateFreeViewerModel() {
            Device.BeginInvokeOnMainThread(() => {
                WillUpdateModel?.Invoke(this, EventArgs.Empty);
                var page = new ActivityPopupPage(new ModelDownloadViewModel(BIMBuildingBaseID));
                page.Closed += ModelDownload_Closed;
                page.Succeeded += ModelDownload_Succeeded;
                Page.Navigation.PushPopupAsyncFixed(page);
            });
        }

        /// <summary>
        /// Handlers are detached before popping so this page cannot raise these events again; the
        /// pop removes every popup, not only the download page.
        /// </summary>
        private void CloseModelDownload(ActivityPopupPage page) {
            Device.BeginInvokeOnMainThread(() => {
                page.Closed -= ModelDownload_Closed;
                page.Succeeded -= ModelDownload_Succeeded;
                Page.Navigation.PopAllPopupAsyncFixed();
            });
        }

        /// <summary>
        /// Closing the popup without success asks the loader to abort this building's transfer
        /// before listeners are notified.
        /// </summary>
        private void ModelDownload_Closed(object sender, ActivityPopupViewModelBase.ClosedEvent args) {
            Loader.RequestAbort(BIMBuildingBaseID);
            CloseModelDownload(sender as ActivityPopupPage);
            DownloadClosed?.Invoke(this, EventArgs.Empty);
        }

        private void ModelDownload_Succeeded(object sender, EventArgs e) {
            CloseModelDownload(sender as ActivityPopupPage);
            DownloadSucceeded?.Invoke(this, EventArgs.Empty);
        }
    }
}
