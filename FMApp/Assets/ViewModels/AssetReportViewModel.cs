/*
 * Drives the asset report page. It loads the asset's report through a per-asset AssetReportCache,
 * builds the list of actions the user may run, and opens the pages those actions lead to. Cache
 * and outbox events feed UpdateBusy and UpdateOutboxStatus, which recompute no-data,
 * HasOutboxItem, the title and the reply button, and raise RefreshToolbar. The measurement, work
 * order and edit handlers each detach themselves after firing once. DisposeViewModel removes the
 * outbox and cache subscriptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Common.Models;

using FM.Common.ViewModels;
using FM.Common.Views;

using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Assets.Utilities;
using FMApp.Assets.Views;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;

using Xamarin.Forms;
using FMViewModels = FM.Common.ViewModels;

namespace FMApp.Assets.ViewModels
{
    public class AssetReportViewModel : FMAppReportViewModel
    {
        public event EventHandler RefreshToolbar;
        public event EventHandler AssetDeleted;
        /// <summary>
        /// Compared with outbox asset actions in Outbox_Changed to tell whether a change concerns
        /// this asset.
        /// </summary>
        private int masterID;

        private AssetHierarchyCache HierarchyCache => UserCache.Instance.AssetHierarchyCache;
        /// <summary>
        /// Null until the cache holds the asset; LineTapped and PerformAction read it without a
        /// check.
        /// </summary>
        public AssetMobile Asset => Cache.Asset;
        public AssetReportCache Cache;

        public event EventHandler<FMReportLine> LineTappedHandler;

        /// <summary>
        /// The null check must come first because CanEditCurrentClassification reads Asset without
        /// one.
        /// </summary>
        public override bool ShowEdit => Asset != null && UserCache.Instance.Settings.AllowEditBuildingParts && CanEditCurrentClassification();

        /// <summary>
        /// Rebuilt on every read, and empty with no asset, which hides the reply button.
        /// AddMeasurement needs all of the following: a set and editable classification, a meter on
        /// the asset, a meter classification, and the add-reading setting. A new ticket also needs
        /// at least one helpdesk topic. The four list actions follow the asset's flags.
        /// </summary>
        public override string[] Actions
        {
            get
            {
                if(Asset == null)
                {
                    return new string[] { };
                }

                var actionList = new System.Collections.Generic.List<AssetMobileAction>();

                if (Asset.ClassificationMasterID > 0 && HierarchyCache.Classifications != null && CanEditCurrentClassification())
                {
                    if (Asset.Meter != null)
                    {
                        ClassificationMobile classification = HierarchyCache.Classifications.FirstOrDefault(c => c.MasterID == Asset.ClassificationMasterID);
                        if (classification != null && classification.IsMeter && UserCache.Instance.Settings.AllowAddReading)
                        {
                            actionList.Add(AssetMobileAction.AddMeasurement);
                        }
                    }
                }

                if(UserCache.Instance.Settings.HasPreventiveMaintenanceAccess && UserCache.Instance.Settings.AllowEditPreventiveMaintenance && !UserCache.Instance.Settings.IsExternal)
                {
                    actionList.Add(AssetMobileAction.CreateWorkOrder);
                }

                if(UserCache.Instance.Settings.HasHelpdeskAccess && UserCache.Instance.Settings.AllowEditHelpDesk && Asset.HelpdeskObject != null && Asset.HelpdeskObject.AvailableTopicMasterIds.Any())
                {
                    actionList.Add(AssetMobileAction.NewTicket);
                }

                if (Asset.HasCompletedTasks)
                {
                    actionList.Add(AssetMobileAction.ShowWorkOrderHistory);
                }

                if (Asset.HasUpcomingTasks)
                {
                    actionList.Add(AssetMobileAction.ShowUpcomingWorkOrders);
                }

                if (Asset.HasServiceAgreements)
                {
                    actionList.Add(AssetMobileAction.ShowServiceAgreements);
                }

                if(Asset.HasRecurringWorkOrders)
                {
                    actionList.Add(AssetMobileAction.RecurringWorkOrders);
                }

                return AssetUtilities.GetSortedList(actionList);
            }
        }

        /// <summary>
        /// ID 0 counts as editable. Otherwise the ID must be among the loaded classifications, so
        /// Edit and AddMeasurement stay hidden until those are loaded.
        /// </summary>
        private bool CanEditCurrentClassification()
        {
            if(Asset.ClassificationMasterID == 0)
            {
                return true;
            }
            return HierarchyCache.Classifications != null && HierarchyCache.Classifications.Count(c => c.MasterID == Asset.ClassificationMasterID) > 0;
        }

        /// <summary>
        /// The cache is fetched first so the handlers attach to it; no load starts here.
        /// </summary>
        public AssetReportViewModel(int masterId, string title)
        {
            Cache = UserCache.Instance.GetAssetReportCache(masterId);

            masterID = masterId;
            PageTitle = title;
            

            Outbox<AssetAction>.Instance.Changed += Outbox_Changed;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            UpdateOutboxStatus();
        }

        public override void DisposeViewModel()
        {
            // Remember to detach event handler in view models!
            Outbox<AssetAction>.Instance.Changed -= Outbox_Changed;
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
            // Covers a CreateWorkOrder subscription that is still in place because no work order
            // was sent before the page closed.
            Outbox<WorkOrderAction>.Instance.Sent -= RefreshAssetForWorkOrder;
        }
        protected override void LoadReport(bool loadFromCache=false)
        {
            Refresh(loadFromCache);
        }

        private void Outbox_Changed(object sender, AssetAction e)
        {
            // Runs first so the check below sees whether this asset still has a pending action.
            UpdateOutboxStatus();

            // If the pending asset isn't saved, the new cached data overwrites
            if(!HasOutboxItem && e.Data.MasterID == masterID)
            {
                Cache.Update(false, true);
            }
        }

        /// <summary>
        /// Cache_CacheChanged clears the pull-to-refresh flag when data arrives.
        /// </summary>
        private void Refresh(bool loadFromCache=false)
        {
            Cache.Update(loadFromCache, true);
            IsPullingToRefresh = true;
            UpdateBusy();
        }

        /// <summary>
        /// Unlike Cache_CacheChanged, it does not reset IsPullingToRefresh or IsBusy.
        /// </summary>
        void Cache_Failed(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        /// <summary>
        /// The loading flags are cleared before UpdateBusy so the recomputed view is not marked as
        /// loading.
        /// </summary>
        void Cache_CacheChanged(object sender, object e)
        {
            IsPullingToRefresh = false;
            IsBusy = false;

            UpdateBusy();

            DispatchReportReady(Cache.Report);
        }

      
        /// <summary>
        /// For an inactive meter the user must confirm first, and answering No opens nothing.
        /// Either way MeasurementAdded is attached to the page, so the report refreshes after a
        /// measurement is sent.
        /// </summary>
        public override async void LineTapped(FMReportLine input)
        {
            if (input.LineType == ReportLineTypeEnum.MeterReading)
            {
                if(!Asset.Meter.IsActive)
                {
                    if (await Navigation.DisplayAlert(Language.Translate("Replaced meter"), Language.Translate("This meter has been replaced. If you are using a QR code, it is recommended to replace it as well. Do you wish to add a measurement to the currently active meter?"), Language.Translate("Yes"), Language.Translate("No")))
                    {
                        AddEnergyMeasurement addEnergyMeasurement = new AddEnergyMeasurement(Asset, true);
                        addEnergyMeasurement.AddMeasurementSent += MeasurementAdded;

                        await Navigation.PushModalAsync(new ExtendedNavigationPage(addEnergyMeasurement));
                    }
                }
                else
                {
                    AddEnergyMeasurement addEnergyMeasurement = new AddEnergyMeasurement(Asset, true);
                    addEnergyMeasurement.AddMeasurementSent += MeasurementAdded;

                    await Navigation.PushModalAsync(new ExtendedNavigationPage(addEnergyMeasurement));
                }
            }
            else
            {
                base.LineTapped(input);
            }
        }

        /// <summary>
        /// Detaching first means each opened page triggers at most one refresh; sender must be the
        /// AddEnergyMeasurement it was attached to.
        /// </summary>
        public void MeasurementAdded(object sender, object e)
        {
            ((AddEnergyMeasurement)sender).AddMeasurementSent -= MeasurementAdded;
            Refresh();
        }

        /// <summary>
        /// UpdateOutboxStatus runs last and calls UpdateView again, so the reply button uses the
        /// fresh HasOutboxItem.
        /// </summary>
        protected override void UpdateBusy()
        {
            NoData = Cache.Report == null;

            UpdateNoData(Cache, false, L.T("No report"));

            UpdateView();

            UpdateOutboxStatus();
        }

        /// <summary>
        /// The title falls back to the translated Information text unless the asset name is not
        /// blank.
        /// </summary>
        private void UpdateView()
        {
            PageTitle = L.T("Information");
            ShowReplyButton = Actions.Any() && !HasOutboxItem;

            RefreshToolbar?.Invoke(this, null);

            if(!string.IsNullOrWhiteSpace(Cache.Asset?.Name))
            {
                PageTitle = Cache.Asset.Name;
            }
        }

        /// <summary>
        /// True while the asset outbox reports an action for this asset's master ID.
        /// </summary>
        private void UpdateOutboxStatus()
        {
            if(Asset == null)
            {
                HasOutboxItem = false;
            }
            else
            {
                HasOutboxItem = Outbox<AssetAction>.Instance.ContainsAction(Asset.MasterID);
            }

            UpdateView();
        }

        /// <summary>
        /// A display string that maps to no handled case does nothing.
        /// </summary>
        public override async Task PerformAction(Page parentPage, string actionString)
        {
            AssetMobileAction action = AssetUtilities.DisplayNameToAction(actionString);

            switch (action)
            {
                case AssetMobileAction.Edit:
                    AddAssetPage addAssetPage = new AddAssetPage(Asset, Cache.Report);
                    addAssetPage.DeleteCompleted += AssetDeleteCompleted;
                    await parentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addAssetPage),true);
                    break;
                case AssetMobileAction.AddMeasurement:
                    if(!Asset.Meter.IsActive)
                    {
                        if (await parentPage.DisplayAlert(Language.Translate("Replaced meter"), Language.Translate("This meter has been replaced. If you are using a QR code, it is recommended to replace it as well. Do you wish to add a measurement to the currently active meter?"), Language.Translate("Yes"), Language.Translate("No")))
                        {
                            AddEnergyMeasurement addEnergyMeasurement = new AddEnergyMeasurement(Asset, true);
                            addEnergyMeasurement.AddMeasurementSent += MeasurementAdded;

                            await parentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addEnergyMeasurement),true);
                        }
                    }
                    else
                    {
                        AddEnergyMeasurement addEnergyMeasurement = new AddEnergyMeasurement(Asset, true);
                        addEnergyMeasurement.AddMeasurementSent += MeasurementAdded;

                        await parentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addEnergyMeasurement),true);
                    }

                    break;

                case AssetMobileAction.CreateWorkOrder:
                    EditWorkOrderViewModel editViewModel = new EditWorkOrderViewModel(RpcUtilities.GetEmptyWorkOrder(), WorkOrderMobileAction.CreateNewWorkOrder);
                    editViewModel.SetPlacement(new PlacementResponse
                    {
                        BuildingMasterID = Asset.RelatedBuildingMasterID,
                        BuildingName = Asset.BuildingName ?? "",
                        BuildingPartMasterID = Asset.MasterID,
                        BuildingPartName = Asset.Name,
                        RoomMasterID = Asset.RelatedRoomMasterID,
                        RoomName = Asset.RoomName
                    });

                    // Lot and map position are copied only when the latitude is not NaN.
                    if (!double.IsNaN(Asset.Latitude))
                    {
                        editViewModel.WorkOrder.RelatedLotMasterID = Asset.RelatedLotMasterID;
                        editViewModel.MapPosition = new Double2(Asset.Latitude, Asset.Longitude);
                    }

                    // RefreshAssetForWorkOrder removes this on the first sent work order action,
                    // whichever work order that is.
                    Outbox<WorkOrderAction>.Instance.Sent += RefreshAssetForWorkOrder;

                    await parentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditWorkOrderPage(editViewModel)),true);
                    break;

                case AssetMobileAction.NewTicket:
                    Building building = BuildingCache.Instance.GetBuilding(Asset.RelatedBuildingMasterID);
                    await parentPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditTicketPage(new FM.Common.ViewModels.EditTicketViewModel(Asset.HelpdeskObject, building))),true);
                    break;

                // Each list action opens an AssetRelatedObjectsListPage for this asset with the
                // matching list type.
                case AssetMobileAction.ShowWorkOrderHistory:
                    await parentPage.Navigation.PushAsyncFixed(new AssetRelatedObjectsListPage(Asset, AssetRelatedObjectsListType.History));
                    break;

                case AssetMobileAction.ShowUpcomingWorkOrders:
                    await parentPage.Navigation.PushAsyncFixed(new AssetRelatedObjectsListPage(Asset, AssetRelatedObjectsListType.Upcoming));
                    break;

                case AssetMobileAction.RecurringWorkOrders:
                    await parentPage.Navigation.PushAsyncFixed(new AssetRelatedObjectsListPage(Asset, AssetRelatedObjectsListType.Recurring));
                    break;

                case AssetMobileAction.ShowServiceAgreements:
                    await parentPage.Navigation.PushAsyncFixed(new AssetRelatedObjectsListPage(Asset, AssetRelatedObjectsListType.ServiceAgreements));
                    break;
            }
        }

        private void RefreshAssetForWorkOrder(object sender, WorkOrderAction e)
        {
            Outbox<WorkOrderAction>.Instance.Sent -= RefreshAssetForWorkOrder;
            Refresh();
        }

        private void AssetDeleteCompleted(object sender, EventArgs e)
        {
            ((AddAssetPage)sender).DeleteCompleted -= AssetDeleteCompleted;
            AssetDeleted?.Invoke(this, EventArgs.Empty);
        }

        public override void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed)
        {
        }
    }
}
