/*
 * Drives the report screen for one preventive-maintenance work order or help-desk ticket, backed
 * by a shared report cache that each constructor points at a single master ID and object type.
 * Cache events and changes in the work-order and ticket outboxes flow into UpdateBusy,
 * UpdateOutboxStatus and UpdateView, which work out whether state-changing actions are still
 * queued, which actions are offered and whether the reply button shows. PerformAction turns a
 * chosen display name back into an action, then queues it in an outbox, opens an edit page, starts
 * a PDF download or runs a QR check-in and check-out that times the work on the device.
 * DisposeViewModel removes the event subscriptions made by the constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using FM;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.PreventiveMaintenance.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using MR.Gestures;
using Rg.Plugins.Popup.Services;

namespace FMApp.PreventiveMaintenance.ViewModels {
    public class PMReportViewModel : FMAppReportViewModel {

        public event EventHandler<MobileContactPerson> ContactLineClicked;
        public event EventHandler RefreshToolbar;
        
        /// <summary>
        /// Report cache reached through the UserCache singleton. The same instance serves every
        /// report view model, so the constructors overwrite its MasterID and ObjectType with the
        /// item being opened.
        /// </summary>
        private PMReportCache Cache => FM.Common.Caching.UserCache.Instance.PMReportCache;
        /// <summary>
        /// The edit button needs a loaded work order or ticket, the edit-preventive-maintenance
        /// setting, an internal user and ShowReplyButton. ShowReplyButton is computed in
        /// UpdateView, so this value follows the last call to UpdateView.
        /// </summary>
        public override bool ShowEdit {
            get {
                if ((Ticket != null || WorkOrder != null)) 
                    return FM.Common.Caching.UserCache.Instance.Settings.AllowEditPreventiveMaintenance && ShowReplyButton && !FM.Common.Caching.UserCache.Instance.Settings.IsExternal;
                return false;
            }
        }

        /// <summary>
        /// This property and Ticket hide the base members and return the full objects loaded into
        /// the cache. base.WorkOrder is the compact item that carries the object type; these two
        /// stay null until the cache has loaded.
        /// </summary>
        public WorkOrderMobile WorkOrder => Cache.WorkOrderMobile;
        public TicketMobile Ticket => Cache.TicketMobile;

        /// <summary>
        /// Builds the action menu from the object type, the user settings and the current status,
        /// then returns display names. PerformAction maps a name back with DisplayNameToAction, so
        /// every name produced here must convert back to its action. Example: an internal editor
        /// viewing an Ordered work order with AssignedCompanyMasterID 5 gets Comment, RequestPrice,
        /// Reject, Delete, Download, QrCode.
        /// </summary>
        public override string[] Actions {
            get {
                var actions = new List<WorkOrderMobileAction>();
                if (base.WorkOrder != null) {
                    var userSettings = UserCache.Instance.Settings;
                    // Ticket branch: only internal users with help-desk or preventive-maintenance
                    // edit rights get actions, and only for the Initiated and Cancelled statuses.
                    // Every other status leaves the list empty, which also hides the reply button
                    // in UpdateView.
                    if (base.WorkOrder.ObjectType == CalbedexFmObjectTypeEnum.TicketMobile && Ticket != null) {
                        if (!userSettings.IsExternal && (userSettings.AllowEditHelpDesk || userSettings.AllowEditPreventiveMaintenance)) {
                            switch (Ticket.HDStatus) {
                                case HelpDeskStatusEnum.Initiated:
                                    actions.Add(WorkOrderMobileAction.StartTicket);
                                    actions.Add(WorkOrderMobileAction.ChangeTicket);
                                    actions.Add(WorkOrderMobileAction.DeleteTicket);
                                    break;
                                case HelpDeskStatusEnum.Cancelled:
                                    actions.Add(WorkOrderMobileAction.Activate);
                                    break;
                            }
                        }
                    } else if (base.WorkOrder.ObjectType == CalbedexFmObjectTypeEnum.WorkOrderMobile && WorkOrder != null) {
                        if (userSettings.IsExternal) {
                            // External users get whatever list the utility builds, and this list
                            // replaces anything collected so far.
                            actions = WorkOrderUtilities.GetExternalActions(WorkOrder);
                        } else {
                            if (Ticket != null) {
                                if (userSettings.AllowEditHelpDesk || userSettings.AllowEditPreventiveMaintenance)
                                    actions.Add(WorkOrderMobileAction.DeleteTicket);
                            }

                            if (userSettings.AllowEditPreventiveMaintenance) {
                                // The lifted comparison is false when the work order or its
                                // company ID is null, so RequestPrice is offered only when a
                                // company ID above zero is assigned.
                                var hasCompany = WorkOrder?.AssignedCompanyMasterID > 0;
                                switch (WorkOrder.Status) {
                                    case WorkOrderStatusEnum.Requested:
                                        actions.Add(WorkOrderMobileAction.Reject);
                                        actions.Add(WorkOrderMobileAction.Start);
                                        actions.Add(WorkOrderMobileAction.Comment);
                                        actions.Add(WorkOrderMobileAction.Delete);
                                        break;
                                    case WorkOrderStatusEnum.Ordered:
                                        actions.Add(WorkOrderMobileAction.Comment);
                                        if (hasCompany) {
                                            actions.Add(WorkOrderMobileAction.RequestPrice);
                                        }

                                        actions.Add(WorkOrderMobileAction.Reject);
                                        actions.Add(WorkOrderMobileAction.Delete);
                                        break;
                                    case WorkOrderStatusEnum.Cancelled:
                                    case WorkOrderStatusEnum.StandBy:
                                        actions.Add(WorkOrderMobileAction.Activate);
                                        break;
                                    case WorkOrderStatusEnum.Answered:
                                    case WorkOrderStatusEnum.ProposalApproved:
                                        actions.Add(WorkOrderMobileAction.Comment);
                                        if (hasCompany) {
                                            actions.Add(WorkOrderMobileAction.RequestPrice);
                                        }

                                        actions.Add(WorkOrderMobileAction.Reject);
                                        actions.Add(WorkOrderMobileAction.Order);
                                        actions.Add(WorkOrderMobileAction.Delete);
                                        break;
                                    case WorkOrderStatusEnum.AwaitingConfirmation:
                                    case WorkOrderStatusEnum.Activated:
                                    case WorkOrderStatusEnum.InProgress:
                                        actions.Add(WorkOrderMobileAction.Comment);
                                        if (hasCompany) {
                                            actions.Add(WorkOrderMobileAction.RequestPrice);
                                        }

                                        actions.Add(WorkOrderMobileAction.Reject);
                                        actions.Add(WorkOrderMobileAction.Cancel);
                                        actions.Add(WorkOrderMobileAction.Delete);
                                        break;
                                    case WorkOrderStatusEnum.Finished:
                                        actions.Add(WorkOrderMobileAction.Comment);
                                        if (hasCompany) {
                                            actions.Add(WorkOrderMobileAction.RequestPrice);
                                        }

                                        actions.Add(WorkOrderMobileAction.Reject);
                                        actions.Add(WorkOrderMobileAction.Cancel);
                                        actions.Add(WorkOrderMobileAction.FinishRestart);
                                        actions.Add(WorkOrderMobileAction.StateRequired);
                                        break;
                                }
                            }
                        }

                        // Download is added for every work-order report, whatever the status or
                        // user type.
                        actions.Add(WorkOrderMobileAction.Download);
                        // QrCode is offered only when neither CheckIn nor CheckOut is already in
                        // the list, so one scan entry appears at most.
                        if (!actions.Contains(WorkOrderMobileAction.CheckIn) && !actions.Contains(WorkOrderMobileAction.CheckOut)) actions.Add(WorkOrderMobileAction.QrCode);
                    }
                }

                return actions.Select(x => WorkOrderUtilities.GetDisplayName(x)).ToList().ToArray();
            }
        }

        /// <summary>
        /// Entry point from a compact item, which keeps its own object type, so tickets and
        /// recurring work orders open here too. Subscriptions made here must be undone in
        /// DisposeViewModel, or the outbox and cache singletons keep this instance alive and keep
        /// calling it.
        /// </summary>
        public PMReportViewModel(WorkOrderCompactItem item) {
            MasterID = item.MasterID;
            base.WorkOrder = item;
            Cache.MasterID = item.MasterID;
            Cache.ObjectType = item.ObjectType;
            ContactCommand = new ClickCommand(ContactClicked);
            // UpdateTitle reads base.WorkOrder.ObjectType, so base.WorkOrder must be set before
            // this call.
            UpdateTitle(item.IdentificationField);
            Outbox<WorkOrderAction>.Instance.Changed += WorkOrderOutbox_Changed;
            Outbox<TicketAction>.Instance.Changed += TicketOutbox_Changed;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;
            // Works out the pending-outbox state and the initial toolbar before any report has
            // loaded.
            UpdateOutboxStatus();
        }

        /// <summary>
        /// Entry point from a list item. Its object type is forced to WorkOrderMobile through a
        /// placeholder compact item, because the list item supplies only a master ID and number.
        /// </summary>
        public PMReportViewModel(WorkOrderListItem item) {
            MasterID = item.MasterID;
            base.WorkOrder = new WorkOrderCompactItem {ObjectType = CalbedexFmObjectTypeEnum.WorkOrderMobile};
            Cache.MasterID = item.MasterID;
            Cache.ObjectType = CalbedexFmObjectTypeEnum.WorkOrderMobile;
            ContactCommand = new ClickCommand(ContactClicked);
            UpdateTitle(item.WorkOrderNumber);
            Outbox<WorkOrderAction>.Instance.Changed += WorkOrderOutbox_Changed;
            Outbox<TicketAction>.Instance.Changed += TicketOutbox_Changed;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;
            UpdateOutboxStatus();
        }

        /// <summary>
        /// Set once the one-second check-in timer has been scheduled, so that repeated
        /// UpdateOutboxStatus calls do not start a second loop.
        /// </summary>
        private bool TimerStarted;
        /// <summary>
        /// Makes the running timer loop return false, and so stop, on its next tick. It is set at
        /// check-out and on reset.
        /// </summary>
        private bool ForceTimerStop;
        /// <summary>
        /// True while the download progress popup is open. ClosePopupPage clears it so that a URL
        /// arriving late no longer opens the PDF viewer.
        /// </summary>
        private bool openingPopupPage;

        public override void DisposeViewModel() {
            Outbox<WorkOrderAction>.Instance.Changed -= WorkOrderOutbox_Changed;
            Outbox<TicketAction>.Instance.Changed -= TicketOutbox_Changed;
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
        }

        /// <summary>
        /// Work-order contacts are preferred. Ticket contacts are used only when no work order is
        /// loaded.
        /// </summary>
        private void ContactClicked() {
            if (!IsContactIncluded) return;
            var workOrderContactPage = new ContactPage(Cache.WorkOrderMobile?.ContactPersons ?? Cache.TicketMobile.ContactPersons);
            NavigateToPage(workOrderContactPage);
        }

        protected override void LoadReport(bool loadFromCache = false) {
            Refresh(loadFromCache);
        }
        
        /// <summary>
        /// While a state-changing action is still queued, the report is not reloaded, so the queued
        /// change is not overwritten by server data. Otherwise the report reloads when the changed
        /// work order is this one, or when this master ID is one of its related help-desk IDs, as
        /// for a ticket linked to that work order.
        /// </summary>
        private void WorkOrderOutbox_Changed(object sender, WorkOrderAction e) {
            UpdateOutboxStatus();
            if (HasOutboxItem) return;
            if (e.Data.WorkOrderMobile.MasterID == MasterID) {
                Refresh();
            } else if (e.Data.WorkOrderMobile.RelatedHelpDeskMasterIDs?.Exists(x => x == MasterID) == true) {
                Refresh();
            }
        }
        
        private void TicketOutbox_Changed(object sender, TicketAction e) {
            UpdateOutboxStatus();
            if (HasOutboxItem) return;
            if (e.Data.TicketMobile.MasterID == MasterID) {
                Refresh();
            }
        }

        /// <summary>
        /// Asks the cache to update. The result arrives later through Cache_CacheChanged or
        /// Cache_Failed, which clear or refresh the busy state.
        /// </summary>
        private void Refresh(bool loadFromCache = false) {
            Cache.Update(loadFromCache, true);
            IsPullingToRefresh = true;
            UpdateBusy();
        }

        private void Cache_Failed(object sender, EventArgs e) {
            UpdateBusy();
        }

        /// <summary>
        /// Runs when a report has loaded: it clears the pull and busy flags, retitles the page from
        /// the report's identification field and hands the report to the base class for display.
        /// </summary>
        private void Cache_CacheChanged(object sender, object e) {
            IsPullingToRefresh = false;  
            IsBusy = false;
            UpdateBusy();
            UpdateTitle(Cache.Report.IdentificationField);
            DispatchReportReady(Cache.Report);
        }

        /// <summary>
        /// Object types other than the three listed here leave PageTitle unchanged.
        /// </summary>
        private void UpdateTitle(string identificationField) {
            switch (base.WorkOrder.ObjectType) {
                case CalbedexFmObjectTypeEnum.WorkOrderMobile:
                    PageTitle = string.Format(L.T("Work order {0}"), identificationField);
                    break;
                case CalbedexFmObjectTypeEnum.TicketMobile:
                    PageTitle = string.Format(L.T("Ticket {0}"), identificationField);
                    break;
                case CalbedexFmObjectTypeEnum.RecurringWorkOrderMobile:
                    PageTitle = string.Format(L.T("Recurring work order {0}"), identificationField);
                    break;
            }
        }

        /// <summary>
        /// NoData follows whether the cache holds a report. The outbox and toolbar state are then
        /// recomputed, because the loaded objects change which actions exist.
        /// </summary>
        protected override void UpdateBusy() {
            NoData = Cache.Report == null;
            UpdateNoData(Cache, false, L.T("No report"), "", true);
            UpdateOutboxStatus();
        }
        
        private void UpdateView() { 
            IsContactIncluded = Cache.TicketMobile?.ContactPersons?.Count > 0 || Cache.WorkOrderMobile?.ContactPersons?.Count > 0;
            // The reply button needs an editable work order or ticket, at least one action and no
            // pending state-changing outbox item. This reads the Actions getter, which rebuilds
            // the whole list each time.
            ShowReplyButton = (Cache.WorkOrderMobile != null && Cache.WorkOrderMobile.IsEditable || Cache.TicketMobile != null && Cache.TicketMobile.IsEditable) && Actions.Any() && !HasOutboxItem;
            RefreshToolbar?.Invoke(this, null);
        }
        
        /// <summary>
        /// Sets HasOutboxItem, starts the check-in timer when needed and refreshes the view. When a
        /// work order is loaded, only the nine listed state-changing action kinds count; comments,
        /// time registrations and other queued kinds do not block the UI. The flag is reset to
        /// false first, so it reflects only the actions queued now.
        /// </summary>
        private void UpdateOutboxStatus() {
            if (WorkOrder != null) {
                var actions = Outbox<WorkOrderAction>.Instance.GetActions(WorkOrder.MasterID);
                HasOutboxItem = false;
                foreach (var action in actions) {
                    switch (action.Data.WorkOrderMobile.Action) {
                        case WorkOrderActionEnum.Create:
                        case WorkOrderActionEnum.Activate:
                        case WorkOrderActionEnum.Order:
                        case WorkOrderActionEnum.Delete:
                        case WorkOrderActionEnum.Start:
                        case WorkOrderActionEnum.Finish:
                        case WorkOrderActionEnum.FinishRestart:
                        case WorkOrderActionEnum.Reject:
                        case WorkOrderActionEnum.Cancel:
                            HasOutboxItem = true;
                            break;
                    }
                }
                
                if (UserConfig.Instance.CurrentWorkOrderMasterID == MasterID) {
                    InitTimer();
                }
            } else if (Ticket != null) {
                HasOutboxItem = Outbox<TicketAction>.Instance.ContainsAction(Ticket.MasterID);
                // For a ticket, a work-order action queued under master ID 0 that lists this
                // ticket among its related help-desk IDs also counts as pending.
                if (!HasOutboxItem && Outbox<WorkOrderAction>.Instance.GetActions(0).Any(x=>x.Data.WorkOrderMobile.RelatedHelpDeskMasterIDs?.Contains(MasterID) == true)) {
                    HasOutboxItem = true;
                }
            }
            
            UpdateView();
        }
        
        /// <summary>
        /// Starts the on-screen elapsed-time display only when this work order is the checked-in
        /// one and a start time is stored. HasTimerStarted is set on every qualifying call, but the
        /// timer loop is scheduled only once.
        /// </summary>
        private void InitTimer() {
            if (UserConfig.Instance.CurrentWorkOrderMasterID != MasterID ||
                !UserConfig.Instance.CurrentWorkOrderStarted.HasValue) return;
            HasTimerStarted = true;
            if (TimerStarted) return;
            TimerStarted = true;
            var timePast = DateTime.UtcNow - UserConfig.Instance.CurrentWorkOrderStarted.Value;
            // Elapsed time is shown as hours, minutes and seconds. For example, 1 h 2 min 3 s
            // since check-in reads 01:02:03.
            CurrentTimer = timePast.ToString(@"hh\:mm\:ss");
            // Device timer callback that recomputes the display every second. Returning false ends
            // the loop, which happens on a forced stop or once the stored start time has been
            // cleared.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                if (ForceTimerStop) return false;
                if (!UserConfig.Instance.CurrentWorkOrderStarted.HasValue) return false;
                timePast = DateTime.UtcNow - UserConfig.Instance.CurrentWorkOrderStarted.Value;
                CurrentTimer = timePast.ToString(@"hh\:mm\:ss");
                return true;
            });
        }

        /// <summary>
        /// The mapped action is written onto both loaded objects before dispatching, so outbox
        /// actions and edit pages created below see the chosen action.
        /// </summary>
        public override async Task PerformAction(Page page, string actionString) {
            var action = WorkOrderUtilities.DisplayNameToAction(actionString);
            if (WorkOrder != null) {
                WorkOrder.Action = WorkOrderUtilities.MobileActionToAction(action);
            }

            if (Ticket != null) {
                Ticket.Action = WorkOrderUtilities.MobileActionToAction(action);
            }

            switch (action) {
                case WorkOrderMobileAction.Download:
                    DownloadClicked(page);
                    break;
                case WorkOrderMobileAction.Start:
                    UpdateWorkOrderWithoutForm(WorkOrderMobileAction.Start);
                    await page.DisplayAlert(L.T("Action executed"), L.T("The work order has been started."), "OK");
                    break;
                case WorkOrderMobileAction.Order:
                    UpdateWorkOrderWithoutForm(WorkOrderMobileAction.Order);
                    await page.DisplayAlert(L.T("Action executed"), L.T("The work order has been ordered."), "OK");
                    break;
                case WorkOrderMobileAction.Cancel:
                    UpdateWorkOrderWithoutForm(WorkOrderMobileAction.Cancel);
                    await page.DisplayAlert(L.T("Action executed"), L.T("The order has been cancelled."), "OK");
                    break;
                case WorkOrderMobileAction.Activate:
                case WorkOrderMobileAction.Delete:
                    UpdateWorkOrderWithoutForm(action);
                    await page.DisplayAlert(L.T("Action executed"), "", "OK");
                    break;
                case WorkOrderMobileAction.StartTicket:
                case WorkOrderMobileAction.DeleteTicket:
                    // Ticket start and delete are queued in the ticket outbox and sent at once,
                    // without a form.
                    Outbox<TicketAction>.Instance.AddAction(new TicketAction(Ticket, action == WorkOrderMobileAction.StartTicket ? TicketMobileAction.Start : TicketMobileAction.Delete));
                    Outbox<TicketAction>.Instance.Fire(false);
                    await page.DisplayAlert(L.T("Action executed"), "", "OK");
                    break;
                case WorkOrderMobileAction.ChangePM:
                {
                    await page.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditWorkOrderPage(WorkOrder, WorkOrderMobileAction.ChangePM)));
                    break;
                }
                case WorkOrderMobileAction.ChangeTicket:
                {
                    var editTicketPage = new EditWorkOrderPage(Ticket);
                    // The handler pops the page when editing completes and unsubscribes itself.
                    editTicketPage.OnCompleted += StartHelpDeskCompleted;
                    await page.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(editTicketPage));
                    break;
                }
                case WorkOrderMobileAction.CheckIn:
                case WorkOrderMobileAction.CheckOut:
                    // Scanning needs camera permission. If it is refused, the user can jump to the
                    // system settings instead.
                    if (await DependencyService.Get<ICheckPermissionService>().RequestPermission(Permission.Camera)) {
                        // The scanner page is pushed on the main thread. Its parser turns the
                        // scanned text into a QRObject, which QrPageOnOnScanResult receives.
                        Device.BeginInvokeOnMainThread(async () => {
                            var qrPage = new ScanQRPage(x => {
                                var qrObject = QRObject.Parse(x);
                                return qrObject;
                            }, new ScanQRPageOptions {InfoText = L.T("Scan a valid QR-code"), IsModal = false});
                            qrPage.QRScanned += QrPageOnOnScanResult;
                            await page.Navigation.PushAsyncFixed(qrPage);
                        });
                    } else {
                        var message = L.T("Allow the app to access your Camera in order to take photos. Change permission in Settings and try again.");
                        var buttonSettings = await Navigation.DisplayAlert(L.T("Access denied"), message, L.T("Open Settings"), L.T("Cancel"));
                        if (buttonSettings)
                            PermissionUtil.OpenPermissionSettings();
                    }
                    break;
                default:
                    // Finish is refused when the day difference from now to the work order's end
                    // date is negative. Every other action, including Finish within the deadline,
                    // goes to the action edit page.
                    if (action == WorkOrderMobileAction.Finish && DateTools.GetDateDifferenceInDays(DateTime.Now, WorkOrder.EndDate) < 0) {
                        await page.DisplayAlert(L.T("Invalid execution date title"), L.T("The deadline of the work order has passed and therefore the work order can not be completed until the deadline has been changed. You can still reject the work order or add a comment asking for a new deadline"), L.T("OK"));
                    } else {
                        var editPage = new EditWorkOrderActionPage(action, WorkOrder, Ticket);            
                        // Some actions need no form. The page reports this through
                        // PushToNavigation, and then only a confirmation is shown.
                        if (editPage.PushToNavigation) {
                            await page.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(editPage));
                        } else {
                            await page.DisplayAlert(L.T("Action executed"), "", "OK");
                        }
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Handles one scan. A null result leaves the scanner open. Otherwise the handler
        /// unsubscribes, pops the scanner and compares the QR building with the work order's
        /// building. Same building and not yet checked in: stores this work order and the current
        /// UTC time as the check-in and shows the running popup. Same building and already checked
        /// in with a start time: stops the timer and offers approve or skip. Different building:
        /// shows an error. Same building, checked in but with no start time: nothing happens apart
        /// from the status refresh.
        /// </summary>
        private void QrPageOnOnScanResult(Object sender, Object qrResult) {
            if (qrResult == null) return;
            if (sender is ScanQRPage) (sender as ScanQRPage).QRScanned -= QrPageOnOnScanResult;
            PopPage();
            var qr = qrResult as QRObject;
            if (WorkOrder.RelatedBuildingMasterID == qr.BuildingMasterId && UserConfig.Instance.CurrentWorkOrderMasterID != WorkOrder.MasterID) {
                UserConfig.Instance.CurrentWorkOrderMasterID = WorkOrder.MasterID;
                UserConfig.Instance.CurrentWorkOrderStarted = DateTime.UtcNow;
                UserConfig.Instance.Save();
                var popup = new RunningWorkOrderPopup(false);
                NavigateToPopup(popup);
            } else if (WorkOrder.RelatedBuildingMasterID == qr.BuildingMasterId && UserConfig.Instance.CurrentWorkOrderMasterID == WorkOrder.MasterID && UserConfig.Instance.CurrentWorkOrderStarted.HasValue) {
                ForceTimerStop = true;
                var popup = new RunningWorkOrderPopup(true);
                popup.ApproveClicked += ApproveWorkOrder;
                popup.SkipClicked += SkipWorkOrder;
                NavigateToPopup(popup);
            } else if (WorkOrder.RelatedBuildingMasterID != qr.BuildingMasterId) {
                Navigation.DisplayAlert(L.T("Invalid QR code"), L.T("The scanned QR code is not placed in the same building as the work order. Please scan a QR code in the same building as the work order."), L.T("OK"));
            }
            UpdateOutboxStatus();
        }

        /// <summary>
        /// Clears the persisted check-in, using -1 as the master ID and a null start time, and
        /// stops the timer display.
        /// </summary>
        private void ResetCheckIn() {
            ForceTimerStop = true;
            UserConfig.Instance.CurrentWorkOrderMasterID = -1;
            UserConfig.Instance.CurrentWorkOrderStarted = null;
            UserConfig.Instance.Save();
            HasTimerStarted = false;
        }
        
        /// <summary>
        /// After confirmation, the time measured between check-in and check-out is discarded and
        /// nothing is queued.
        /// </summary>
        private async void SkipWorkOrder(object sender, EventArgs e) {
            if(await Navigation.DisplayAlert(L.T("Are you sure?"), L.T("This will reset the registered time between check-in and check-out, and you won't be able to add it to the work order."), L.T("Yes"), L.T("Cancel"))) {
                PopPopupPage();
                WorkOrder.MinutesRegistered = 0;
                ResetCheckIn();
                UpdateOutboxStatus();
            }
        }
        
        private void ApproveWorkOrder(object sender, EventArgs e) {
            // The minutes must be computed before ResetCheckIn clears the start time, which .Value
            // needs. The cast truncates, so 90.7 elapsed minutes become 90.
            WorkOrder.MinutesRegistered = (int) (DateTime.UtcNow - UserConfig.Instance.CurrentWorkOrderStarted.Value).TotalMinutes;
            ResetCheckIn();
            // The time is queued as a time-consumption entry on this work order and sent at once.
            Outbox<WorkOrderAction>.Instance.AddAction(new WorkOrderAction(WorkOrder, new TimeConsumptionMobile {Amount = WorkOrder.MinutesRegistered, WorkOrderMasterID = WorkOrder.MasterID }));
            Outbox<WorkOrderAction>.Instance.Fire(false);
            UpdateOutboxStatus();
        }

        /// <summary>
        /// Page that opened the download popup, kept so that ClosePopupPage can pop it later. It is
        /// cleared afterwards.
        /// </summary>
        private Page currentPage;
        
        /// <summary>
        /// Internal users choose an internal or external report; external users always get the
        /// external one. Cancelling or dismissing the sheet, which returns null, aborts. The PDF
        /// URL callback then closes the progress popup and opens the viewer, unless the user has
        /// already closed the popup.
        /// </summary>
        private async  void DownloadClicked(Page page) {
            currentPage = page;
            var makeInternalReport = false;
            if (UserCache.Instance.Settings.IsExternal == false) {
                var responseString = await page.DisplayActionSheet(L.T("Download report"), L.T("Cancel"), null, L.T("For internal"), L.T("For external"));
                if (responseString == L.T("Cancel") || responseString == null) {
                    return;
                }
                makeInternalReport= responseString == L.T("For internal") ? true:false;
            }
            
            var downloadViewModel = new DownloadReportViewModel();
            openingPopupPage = true;
            downloadViewModel.Closed += ClosePopupPage;
            await page.Navigation.PushPopupAsyncFixed(new ActivityPopupPage(downloadViewModel, true));
            downloadViewModel.Start();
            GetPDFReportURL(makeInternalReport, reportUrl => { 
                Device.BeginInvokeOnMainThread(() => { 
                    if (!openingPopupPage) return;
                    downloadViewModel.Completed();
                    try {
                        if (PopupNavigation.Instance.PopupStack.Count > 0) 
                            page.Navigation.PopPopupAsyncFixed(false);
                        // The display name is the segment after the last backslash. For example, a
                        // URL ending in a\b\report.pdf gives report.pdf, and a URL without
                        // backslashes is used whole.
                        var report = reportUrl.Split(new string[] { "\\"}, StringSplitOptions.None).LastOrDefault();
                        var vm = new PDFViewerViewModel(reportUrl, report);
                        page.Navigation.PushAsyncFixed(new PDFViewerPage(vm, false));  
                    } catch (Exception) {
                        // If the viewer cannot be opened, the URL is handed to the device to open.
                        Device.OpenUri(new Uri(reportUrl));
                    }
                }); 
            }, exc => { 
                downloadViewModel.OnFailed();
            });
        }
        
        /// <summary>
        /// Runs when the user closes the progress popup. It unsubscribes, marks the popup as closed
        /// so that a later download result is ignored, and pops the popup when one is still on the
        /// stack.
        /// </summary>
        private async void ClosePopupPage(object sender, ActivityPopupViewModelBase.ClosedEvent e)  {
            (sender as DownloadReportViewModel).Closed -= ClosePopupPage;
            openingPopupPage = false;
            if (PopupNavigation.Instance.PopupStack.Count > 0) 
                await currentPage.Navigation.PopPopupAsyncFixed(false);
            currentPage = null;
        }

        private void StartHelpDeskCompleted(object sender, EventArgs e) {
            (sender as EditWorkOrderPage).OnCompleted -= StartHelpDeskCompleted;
            PopPage();
        }

        /// <summary>
        /// Queues an action that needs no form and sends it. The status refresh then marks a
        /// state-changing action as pending, which hides the reply button until the outbox clears.
        /// </summary>
        private void UpdateWorkOrderWithoutForm(WorkOrderMobileAction workOrderMobileAction) {
            Outbox<WorkOrderAction>.Instance.AddAction(new WorkOrderAction(WorkOrder, workOrderMobileAction));
            Outbox<WorkOrderAction>.Instance.Fire(false);
            UpdateOutboxStatus();
        }

        /// <summary>
        /// An email line opens a contact only when its address matches a contact, with work-order
        /// contacts searched before ticket contacts. An email line with no match does nothing and
        /// is not passed to the base class. Every other line type goes to the base class.
        /// </summary>
        public override void LineTapped(FM.Common.Models.FMReportLine input) {
            var line = input;
            if (line.LineType == ReportLineTypeEnum.Email) {
                MobileContactPerson contact;
                if (WorkOrder != null && WorkOrder.ContactPersons.Any(c => c.Email == line.LinkValue)) {
                    contact = WorkOrder.ContactPersons.First(c => c.Email == line.LinkValue);    
                } else if (Ticket != null && Ticket.ContactPersons.Any(c => c.Email == line.LinkValue)) {
                    contact = Ticket.ContactPersons.First(c => c.Email == line.LinkValue);       
                } else {
                    return;
                }
                
                ContactLineClicked?.Invoke(this, contact);
                return;
            }
            base.LineTapped(input);
        }
        
        protected override void RefreshOnAsset(object sender, EventArgs e) {
            Refresh();
        }

        /// <summary>
        /// Requests the PDF for this master ID and the compact item's object type. A failure
        /// reports a fixed localized message, not the error details. When neither a work order nor
        /// a ticket is loaded, the method returns without calling either callback.
        /// </summary>
        public override void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed) {
            if (WorkOrder == null && Ticket == null) return; 

            try {
                WS.S.BeginPrintPdfReport(MasterID, base.WorkOrder.ObjectType, isInternal, (ex, elm) => { failed($"{L.T("Print failed")}"); }, res => { completed(res); });
            } catch {
            }
        }
    }
}
