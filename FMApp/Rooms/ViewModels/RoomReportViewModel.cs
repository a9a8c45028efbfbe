/*
 * Drives the room report page from a shared room report cache and the room outbox. The constructor
 * points the cache at the room's MasterID and subscribes to cache and outbox events. Cache updates
 * reset the busy flags and publish the report. An outbox change reloads from the server once no
 * room action for this room is pending. DisposeViewModel detaches the handlers from these
 * singletons; without it they keep this instance reachable.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.Models;
using FMApp.Common.Helpers;
using FMApp.Common.ViewModels;
using FM.Rooms.Caching;
using FM.Assets.Caching;
using FM.Service;
using Common.Caching.Synchronization;
using Xamarin.Forms;
using FM.PreventiveMaintenance.Caching;
using System.Threading.Tasks;

namespace FMApp.Rooms.ViewModels
{
    public class RoomReportViewModel : FMAppReportViewModel
    {
        #region Events
        public event EventHandler RoomDeleted;
        public event EventHandler RoomEdited;
        #endregion

        #region Properties
        #region Privates
        /// <summary>
        /// The cache is one shared instance, so the most recently constructed view model decides
        /// which room it loads.
        /// </summary>
        private RoomReportCache Cache => RoomReportCache.Instance;
		#endregion
		#region Publics
		public RoomMobile Room => Cache.Room;

        /// <summary>
        /// With no actions, Actions.Any() is always false, and UpdateView never shows the reply
        /// button.
        /// </summary>
        public override string[] Actions => new string[] { };

		/// <summary>
		/// Editing is offered only to users whose settings are not marked external.
		/// </summary>
		public override bool ShowEdit => !FM.Common.Caching.UserCache.Instance.Settings.IsExternal;
		#endregion
		#endregion

		public RoomReportViewModel(int masterId, string title)
        {
            MasterID = masterId;
            Cache.MasterID = masterId;

            PageTitle = L.T("Room information");


            Outbox<RoomAction>.Instance.Changed += Outbox_Changed;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            // Sets the initial pending-action state before any report arrives. With no room cached
            // yet, this yields false.
            UpdateOutboxStatus();

        }

        public override void DisposeViewModel()
		{
            Outbox<RoomAction>.Instance.Changed -= Outbox_Changed;
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;

            Outbox<WorkOrderAction>.Instance.Sent -= RefreshRoomForWorkOrder;
        }

        protected override void LoadReport(bool loadFromCache = false)
        {
            Refresh(loadFromCache);
        }

        private void Outbox_Changed(object sender, RoomAction e)
        {
            UpdateOutboxStatus();

            // Reloads only when no room action is still pending and the changed action belongs to
            // this room. Passing false skips the cached copy.
            if (!HasOutboxItem && e.Data.MasterID == MasterID)
            {
                Cache.Update(false, true);
            }
        }

        private void Refresh(bool loadFromCache = false)
        {
            Cache.Update(loadFromCache, true);

            // The flag is set after Update starts, and it is cleared again in Cache_CacheChanged.
            IsPullingToRefresh = true;

            UpdateBusy();
        }

        private void Cache_Failed(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        private void Cache_CacheChanged(object sender, object e)
		{
            IsPullingToRefresh = false;
            IsBusy = false;

            UpdateBusy();

            // Busy state is settled before the report is dispatched, so the page sees the final
            // no-data and button state.
            DispatchReportReady(Cache.Report);
        }

        public override void LineTapped(FMReportLine input)
        {
            var line = input;

            if (line.LineType == ReportLineTypeEnum.Link && !string.IsNullOrWhiteSpace(line.LinkValue))
            {
                if (!line.LinkValue.StartsWith("http"))
                {
                    line.LinkValue = $"http://{line.LinkValue}";
                }

                Device.OpenUri(new Uri(line.LinkValue));
            }
        }

        protected override void UpdateBusy()
        {
            // NoData is true whenever the cache holds no report, before the no-data message is
            // applied.
            NoData = Cache.Report == null;

            UpdateNoData(Cache, noDataMessage: L.T("No report"));
            UpdateView();

            UpdateOutboxStatus();
        }

        private void UpdateView()
        {
            ShowReplyButton = Actions.Any() && !HasOutboxItem;
        }

        private void UpdateOutboxStatus()
        {
            // Without a loaded room there is no MasterID to look up, so no pending action is
            // assumed.
            if (Room == null)
                HasOutboxItem = false;
            else
                HasOutboxItem = Outbox<RoomAction>.Instance.ContainsAction(Room.MasterID);

            UpdateView();
        }

        public override async Task PerformAction(Page parentPage, string actionString)
        {
            var type = FMApp.Common.Helpers.RoomUtilities.DisplayNameToAction(actionString);
        }

        private void EditRoomSent(object sender, EventArgs e)
		{
            RoomEdited?.Invoke(this, null);
        }

        private void RefreshRoomForWorkOrder(object sender, WorkOrderAction e)
		{
            // The handler removes itself first, so each subscription triggers only one refresh.
            // The refresh then reloads from the server, not the cache.
            Outbox<WorkOrderAction>.Instance.Sent -= RefreshRoomForWorkOrder;
            Refresh(false);
        }
    }
}
