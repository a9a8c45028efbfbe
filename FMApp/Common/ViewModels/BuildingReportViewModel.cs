/*
 * Shows the report for one building, chosen by master ID, and reads both the building and the
 * report from the shared BuildingReportCache in UserCache. The constructor points the cache at the
 * master ID and subscribes to the building outbox and to the cache events. DisposeViewModel
 * detaches these handlers again. Loading goes through Refresh to Cache.Update. When the cache
 * raises CacheChanged, the busy flags are cleared and Cache.Report is passed to
 * DispatchReportReady. Whether a BuildingAction for this building is still queued in the outbox
 * decides if the reply button is shown, and a reload follows once that queue entry is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Utilities;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Common.Helpers;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class BuildingReportViewModel : FMAppReportViewModel
    {
        #region Events

        public event EventHandler BuildingDeleted;
        public event EventHandler BuildingEdited;

        #endregion Events

		#region Cache

        /// <summary>
        /// The cache is shared through UserCache.Instance, so the MasterID set in the constructor
        /// applies to anything else reading the same cache.
        /// </summary>
        BuildingReportCache Cache { get { return UserCache.Instance.BuildingReportCache; } }

        public Building Building { get { return Cache.Building; } }

        /// <summary>
        /// Editing requires the setting to allow it and at least one layer field configured on
        /// buildings.
        /// </summary>
        public override bool ShowEdit
        {
            get { return UserCache.Instance.Settings.AllowEditBuildingMass && 
                         UserCache.Instance.Settings.NumberOfLayerfieldsOnBuilding > 0; }
        }

		#endregion Cache

        #region Actions

        public override string[] Actions
        {
            get
            {
                // Returns an empty array while the cache has no building.
                return Building == null ? new string[]{} : BuildingUtilities.GetSortedList(new List<BuildingActionEnum>());
            }
        }

        /// <summary>
        /// A local copy, so Outbox_Changed compares against the building this view model was opened
        /// for even if the shared cache's MasterID is reassigned later.
        /// </summary>
        int masterID = 0;

		#endregion Actions

		#region Construction / Destruction

		public BuildingReportViewModel(int masterId, string title)
        {
            masterID = masterId;

            Cache.MasterID = masterId;

            PageTitle = L.T("Building information");

			// Each subscription here has a matching removal in DisposeViewModel.
			Outbox<BuildingAction>.Instance.Changed += Outbox_Changed;

            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            UpdateOutboxStatus();
        }

        public override void DisposeViewModel()
        {
            Outbox<BuildingAction>.Instance.Changed -= Outbox_Changed;

            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;

            Outbox<WorkOrderAction>.Instance.Sent -= RefreshBuildingForWorkOrder;
        }

        #endregion Construction / Destruction

        #region FMAppReport

        protected override void LoadReport(bool loadFromCache = false)
        {
            Refresh(loadFromCache);
        }

        void Outbox_Changed(object sender, BuildingAction e)
        {
            UpdateOutboxStatus();

            // HasOutboxItem was just recomputed. The cache reloads only when no action for the
            // building remains queued and the event concerns this building's master ID.
            if (!HasOutboxItem && e.Data.MasterID == masterID)
            {
                Cache.Update(false, true);
            }
        }

        void Refresh(bool loadFromCache = false)
        {
            Cache.Update(loadFromCache, true);

            // Set after starting the update and cleared again in Cache_CacheChanged.
            IsPullingToRefresh = true;

            UpdateBusy();
        }

        void Cache_Failed(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        void Cache_CacheChanged(object sender, object e)
        {
            // Both flags are cleared before UpdateBusy, so the no-data state and view are
            // recomputed against the new report.
            IsPullingToRefresh = false;
            IsBusy = false;

            UpdateBusy();

            DispatchReportReady(Cache.Report);

        }

        protected override void UpdateBusy()
        {
            // A null report counts as no data, which makes UpdateNoData show the "No report"
            // message.
            NoData = Cache.Report == null;
			UpdateNoData(Cache, false, L.T("No report"), setMessageAndIconAndShowStateInCell: true);

            UpdateView();
            UpdateOutboxStatus();
        }

		#region PDF

		public override void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed)
		{
		}

		#endregion PDF

        void UpdateView()
        {
            // The reply button needs at least one action and no queued outbox item. Actions is
            // empty while Building is null.
            ShowReplyButton = Actions.Any() && !HasOutboxItem;
        }

        void UpdateOutboxStatus()
        {
            // With no building loaded there is no master ID to look up, so nothing counts as
            // pending.
            if (Building == null)
                HasOutboxItem = false;
            else
                HasOutboxItem = Outbox<BuildingAction>.Instance.ContainsAction(Building.MasterID);

            UpdateView();
        }

        #endregion FMAppReport

        #region Actions

        public override async System.Threading.Tasks.Task PerformAction(Page parentPage, string actionString)
        {
            var action = BuildingUtilities.DisplayNameToAction(actionString);
        }

        #endregion ActionsBtn

        void RefreshBuildingForWorkOrder(object sender, WorkOrderAction e)
        {
            // Detaches itself before refreshing, so one sent work order triggers one refresh.
            // DisposeViewModel also detaches it in case it never fired.
            Outbox<WorkOrderAction>.Instance.Sent -= RefreshBuildingForWorkOrder;

            Refresh();
        }
    }
}
