/*
 * Runs the work-order main page. It offers commands for a new work order, pull-to-refresh and QR
 * scanning, and turns work-order folder cache events into ListReady notifications that carry the
 * current folders. The constructor subscribes to the shared folder cache and to the work-order and
 * help-desk outbox singletons. It then fires both outboxes on a background task and passes any
 * fault to the error reporter. Update refreshes the caches and retries the outboxes, but holds an
 * outbox back for a minute after it reports a failure. DisposeViewModel removes the handlers that
 * this instance added to those shared objects.
 */
using System;
using System.Threading.Tasks;
using Common.Caching;
using Common.ViewModels;
using System.Collections.Generic;
using System.Linq;
using FM.Service;
using System.Windows.Input;
using Xamarin.Forms;
using Common.Utilities;
using Common.Views;
using Common.Caching.Synchronization;
using FM.PreventiveMaintenance.Caching;
using FM.Common.Models;
using Common.DependencyServices;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public class PMMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by the cache handler with Cache.Folders exactly as the cache holds it, and
        /// UpdateBusy treats that list as possibly null.
        /// </summary>
        public event EventHandler<List<WorkOrderFolder>> ListReady;
        /// <summary>
        /// Raised with null event args when NewWorkOrderCommand runs, and the view model itself
        /// does no navigation for a new work order.
        /// </summary>
        public event EventHandler AddWorkOrderClicked;

        ICommand _newWorkorderCommand;
        public ICommand NewWorkOrderCommand
        {
            get
            {
                return _newWorkorderCommand;
            }
            private set
            {
                // Skips the change notification when the same command is assigned again.
                if (Equals(_newWorkorderCommand, value)) { return; }
                _newWorkorderCommand = value;
                OnPropertyChanged("NewWorkOrderCommand");
            }
        }

        ICommand _qrCodeClickedCommand;
        public ICommand QrCodeClickedCommand
        {
            get
            {
                return this._qrCodeClickedCommand;
            }
            private set
            {
                if (Equals(_qrCodeClickedCommand, value)) { return; }
                _qrCodeClickedCommand = value;
                OnPropertyChanged("QrCodeClickedCommand");
            }
        }

        /// <summary>
        /// Read from user settings on every access, and no change notification is raised for it in
        /// this class.
        /// </summary>
        public bool QrButtonVisible => FM.Common.Caching.UserCache.Instance.Settings.IsPreventiveMaintenanceQrEnabled;

        /// <summary>
        /// Every access goes through UserCache.Instance, so the constructor and DisposeViewModel
        /// subscribe and unsubscribe on whichever cache is current at that moment.
        /// </summary>
        public FM.Common.Caching.WorkOrderFolderCache Cache => FM.Common.Caching.UserCache.Instance.WorkOrderFolderCache;

        /// <summary>
        /// Derived from NumberOfOutboxItems, and NotifyOutboxNumberChanged raises change for both.
        /// </summary>
        public string OutboxNumber => this.NumberOfOutboxItems.ToString();


        Outbox<WorkOrderAction> workOrderOutbox;
        Outbox<HelpDeskAction> helpDeskOutbox;

        public bool ShowFAB => FM.Common.Caching.UserCache.Instance.Settings.AllowEditPreventiveMaintenance;

        public PMMainViewModel()
        {
            PageTitle = L.T("Work orders");
            PullToRefreshCommand = new Command(PullToRefresh);
            NewWorkOrderCommand = new Command(() =>
            {
                AddWorkOrderClicked?.Invoke(this, null);
            });
            QrCodeClickedCommand = new Command(QrCodeClicked);
            // StatusChanged is routed to the same handler as CacheChanged, so a status change also
            // refreshes the badge, the no-data state and the folder list.
            Cache.CacheChanged += WorkOrderFolderCache_CacheChanged;
            Cache.StatusChanged += WorkOrderFolderCache_CacheChanged;

            workOrderOutbox = Outbox<WorkOrderAction>.Instance;
            helpDeskOutbox = Outbox<HelpDeskAction>.Instance;
            workOrderOutbox.Changed += WorkOrderOutbox_Changed;
            workOrderOutbox.Failed += WorkOrderOutbox_Failed;
            helpDeskOutbox.Changed += HelpDeskOutbox_Changed;
            helpDeskOutbox.Failed += HelpDeskOutbox_Failed;

            // The first outbox send runs off the calling thread, and OnlyOnFaulted means the error
            // reporter is called only when the task throws.
            Task.Run(() =>
            {
                workOrderOutbox.Fire(true);
                helpDeskOutbox.Fire(true);
            })
            .ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Asks for camera permission, then pushes a non-modal scan page whose QRScanned event
        /// feeds Info_QrScanned; when permission is denied, choosing Open Settings in the alert
        /// opens the permission settings.
        /// </summary>
        private async void QrCodeClicked()
        {

            // CHECK IF PERMISSION IS GRANTED
            var useCameraIsGranted = await DependencyService.Get<ICheckPermissionService>().RequestPermission(Permission.Camera);

            if (useCameraIsGranted)
            {
                // Building and pushing the scan page is marshalled to the main thread after the
                // permission await.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var info = new ScanQRPage(QRObject.Parse, new ScanQRPageOptions()
                    {
                        InfoText = L.T("Scan a valid QR-code"),
                        IsModal = false
                    });
                    info.QRScanned += Info_QrScanned;
                    await this.Navigation.PushAsync(info);
                });
            }
            else
            {
                var msg = L.T("Allow the app to access your Camera in order to take photos. Change permission in Settings and try again.");

                if (await this.Navigation.DisplayAlert(L.T("Access denied"), msg, L.T("Open Settings"), L.T("Cancel")))
                {
                    PermissionUtil.OpenPermissionSettings();
                }
            }
        }

        /// <summary>
        /// Rejects a result that is not a QRObject, and rejects a customer mismatch unless both IDs
        /// fall in the same accepted pair; it then unsubscribes, pops the scanner and opens a page
        /// chosen by object type.
        /// </summary>
        private async void Info_QrScanned(object sender, object qrResult)
        {
            var qrObject = qrResult as QRObject;

            if (qrObject == null)
            {
                await this.Navigation.DisplayAlert(L.T("Invalid QR-code"),
                    L.T("You have scanned a QR-code which could not be read. Please scan a valid Calbedex QR-code"), L.T("OK"));
                return;
            }

            // The direct comparison ignores case, and the pair checks below lower-case both sides,
            // so current ID "SLKE" against scanned "slks" fails here but passes as isSameCompany.
            if (!global::Common.Models.UserData.CustomerID.Equals(qrObject.CustomerId, StringComparison.OrdinalIgnoreCase))
            {
                var isSameCompany = (global::Common.Models.UserData.CustomerID.ToLower() == "slke" || global::Common.Models.UserData.CustomerID.ToLower() == "slks") &&
                                    (qrObject.CustomerId.ToLower() == "slke" || qrObject.CustomerId.ToLower() == "slks");

                var lundVitt = (global::Common.Models.UserData.CustomerID.ToLower() == "7c8d1" || global::Common.Models.UserData.CustomerID.ToLower() == "pol") &&
                               (qrObject.CustomerId.ToLower() == "7c8d1" || qrObject.CustomerId.ToLower() == "pol");

                // On a rejected code the handler returns before unsubscribing or popping, so the
                // scanner stays open and subscribed for another scan.
                if (!isSameCompany && !lundVitt)
                {
                    AppUtils.DisplayAlert(L.UT("Your customer ID does not match the customer ID of the QR code."), string.Empty, null);

                    return;
                }
            }

            // Unsubscribing before the pop keeps later scan events from this page from reaching
            // the handler again.
            if (sender is ScanQRPage)
            {
                (sender as ScanQRPage).QRScanned -= Info_QrScanned;
            }

            await this.Navigation.PopAsync();

            // Building-part codes open the asset report for the master ID and label, and every
            // other object type opens the generic QR result page.
            if (qrObject.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var page = new Assets.Views.AssetReportPage(qrObject.MasterID, qrObject.AssetLabel);
                    this.Navigation.PushAsync(page);
                });
            }
            else // Work Order/Workgroup/helpdeskobject
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var page = new Common.Views.QrResultPage(qrObject.ToHelpdeskObjectInfo());
                    this.Navigation.PushAsync(page);
                });
            }
        }

        /// <summary>
        /// Initialize everything in order to view data on the Workorder main page
        /// </summary>
        public void Initialize()
        {
            // The first load reads from the cache and runs the full update, which includes layer
            // fields, organisations and outbox fires with true.
            this.Update(true, false);
        }

        void FoldersUpdated(List<WorkOrderFolder> folders)
        {
            this.ListReady?.Invoke(this, folders);
        }

        public void PullToRefresh()
        {
            // Pull-to-refresh skips the cache (loadFromCache false) and runs the full, non-minimal
            // update.
            this.IsPullingToRefresh = true;
            this.IsBusy = true;
            this.Update(false, false);
        }

        void HelpDeskOutbox_Changed(object sender, HelpDeskAction e)
        {
            NotifyOutboxNumberChanged();
        }

        void HelpDeskOutbox_Failed(object sender, HelpDeskAction e)
        {
            // Recording the failure time makes Update skip firing this outbox for the next minute.
            this.LastHelpDeskErrorTimestamp = DateTime.Now;
        }

        void WorkOrderOutbox_Changed(object sender, WorkOrderAction e)
        {
            NotifyOutboxNumberChanged();
        }

        void WorkOrderOutbox_Failed(object sender, WorkOrderAction e)
        {
            this.LastWorkOrderErrorTimestamp = DateTime.Now;
        }

        /// <summary>
        /// Null means no recent failure, and Update clears each timestamp once more than a minute
        /// has passed.
        /// </summary>
        DateTime? LastHelpDeskErrorTimestamp;
        DateTime? LastWorkOrderErrorTimestamp;

        /// <summary>
        /// With minimal true (the default) it refreshes only the folder cache and fires the
        /// outboxes with false; with minimal false it also refreshes layer fields and organisations
        /// with ignoreTimelimit and fires with true.
        /// </summary>
        public void Update(bool loadFromCache = false, bool minimal = true)
        {
            // These are not part of the minimal update
            if (!minimal)
            {
                FM.Common.Caching.LayerFieldCache.Instance.Update(loadFromCache, ignoreTimelimit: true);
                FM.Common.Caching.UserCache.Instance.OrganisationCache.Update(loadFromCache, ignoreTimelimit: true);
            }

            Cache.Update(loadFromCache, true);

            // Don't retry for a minute after an outbox error
            if (!this.LastWorkOrderErrorTimestamp.HasValue || (DateTime.Now - this.LastWorkOrderErrorTimestamp.Value).TotalMinutes > 1)
            {
                // With a failure 50 seconds ago TotalMinutes is about 0.83, so firing is skipped;
                // at 65 seconds it is about 1.08, so the timestamp is cleared and the outbox
                // fires.
                this.LastWorkOrderErrorTimestamp = null;
                workOrderOutbox.Fire(!minimal);
            }
            if (!this.LastHelpDeskErrorTimestamp.HasValue || (DateTime.Now - this.LastHelpDeskErrorTimestamp.Value).TotalMinutes > 1)
            {
                this.LastHelpDeskErrorTimestamp = null;
                helpDeskOutbox.Fire(!minimal);
            }

            // Recomputed after the refreshes are requested, so NoData reflects the cache's folders
            // at this moment.
            this.UpdateBusy();
        }

        /// <summary>
        /// All three properties derive from the outbox counts, so each outbox change announces all
        /// of them.
        /// </summary>
        void NotifyOutboxNumberChanged()
        {
            OnPropertyChanged(nameof(this.OutboxNumber));
            OnPropertyChanged(nameof(this.NumberOfOutboxItems));
            OnPropertyChanged(nameof(this.ShowOutbox));
        }

        public int NumberOfOutboxItems => workOrderOutbox.GetAllActionsCount() + helpDeskOutbox.GetAllActionsCount();
        /// <summary>
        /// Both counts are read afresh on every access and give the same sum as
        /// NumberOfOutboxItems.
        /// </summary>
        public bool ShowOutbox => workOrderOutbox.GetAllActionsCount() + helpDeskOutbox.GetAllActionsCount() > 0;

        /// <summary>
        /// Shared by CacheChanged and StatusChanged. It updates the no-data state, sets the
        /// work-orders tab badge to the inbox count and passes the folders on through ListReady.
        /// </summary>
        void WorkOrderFolderCache_CacheChanged(object sender, object e)
        {
            this.UpdateBusy();
            FMApp.Common.Views.ModulesTabbedPage.SetModuleBadge(Common.Views.ModulesTabbedPage.Module.WorkOrders, this.Cache.GetInboxCount());
            this.FoldersUpdated(this.Cache.Folders);
        }

        private void UpdateBusy()
        {
            // True only for a non-null empty folder list, so a null list leaves NoData false.
            this.NoData = Cache.Folders != null && !Cache.Folders.Any();

            this.UpdateNoData(this.Cache, false, L.T("No folders"));
        }

        /// <summary>
        /// Removes each handler the constructor added, and Cache is read again here, so the cache
        /// removals only take effect on the instance subscribed to earlier.
        /// </summary>
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= this.WorkOrderFolderCache_CacheChanged;
            Cache.StatusChanged -= this.WorkOrderFolderCache_CacheChanged;
            workOrderOutbox.Changed -= WorkOrderOutbox_Changed;
            workOrderOutbox.Failed -= WorkOrderOutbox_Failed;
            helpDeskOutbox.Changed -= HelpDeskOutbox_Changed;
            helpDeskOutbox.Failed -= HelpDeskOutbox_Failed;
        }
    }
}
