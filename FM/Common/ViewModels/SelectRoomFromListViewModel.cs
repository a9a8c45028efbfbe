using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using FMApp.DependencyServices;
using FM.Rooms.Caching;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    /// <summary>
    /// Lists the rooms of one building for picking a room. Rows are rebuilt from RoomReportCache
    /// whenever the cache reports a change or a status change, and a synthetic "All rooms" row
    /// heads the list whenever at least one room exists.
    /// </summary>
    public class SelectRoomFromListViewModel : ViewModelSearchable<RoomItem>
    {
        private ICommand _SelectFloorCommand;
        public ICommand SelectFloorCommand
        {
            get => _SelectFloorCommand;
            private set
            {
                if (Equals(_SelectFloorCommand, value)) return;
                _SelectFloorCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _SelectRoomCommand;
        public ICommand SelectRoomCommand
        {
            get => _SelectRoomCommand;
            private set
            {
                if (Equals(_SelectRoomCommand, value)) return;
                _SelectRoomCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _SelectAllRoomsCommand;
        public ICommand SelectAllRoomsCommand
        {
            get => _SelectAllRoomsCommand;
            private set
            {
                if (Equals(_SelectAllRoomsCommand, value)) return;
                _SelectAllRoomsCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _RetryCommand;
        public ICommand RetryCommand
        {
            get => _RetryCommand;
            private set
            {
                if (Equals(_RetryCommand, value)) return;
                _RetryCommand = value;
                OnPropertyChanged();
            }
        }

        private Building _SelectedBuilding;
        public Building SelectedBuilding
        {
            get => _SelectedBuilding;
            set
            {
                if (Equals(_SelectedBuilding, value)) return;
                _SelectedBuilding = value;
                OnPropertyChanged();
            }
        }

        private RoomReportCache Cache => RoomReportCache.Instance;

        /// <summary>
        /// Raised when the view should scroll to a row with a given position, for example because the user has selected this row from another view.
        /// </summary>
        public event EventHandler<int> ScrollToRow;
        /// <summary>
        /// True iff the view has scrolled to a row.
        /// </summary>
        private bool HasScrolledToRow;


        /// <summary>
        /// The RoomMasterID for the selected room. Changes will be notified.
        /// </summary>
        public int? SelectedRoomMasterID
        {
            get => selectedRoomMaster;
            set
            {
                // This is a nullable comparison, so switching between null and 0 counts as a
                // change and raises every notification, although HasSelectedRoom is false for
                // both.
                if (SelectedRoomMasterID == value) return;
                selectedRoomMaster = value;
                OnPropertyChanged();
                UpdateUI();
                OnPropertyChanged("SelectedRoom");
                OnPropertyChanged("SelectedRoomName");
                OnPropertyChanged("SelectedRoomDetail");
                OnPropertyChanged("HasSelectedRoom");
            }
        }
        private int? selectedRoomMaster;

        /// <summary>
        /// Raised when the SelectRoomCommand is executed, i.e. the user has selected a room (possibly no room)
        /// on a page where there is a bottom panel with "SelectedRoom" and a corresponding button (for example RoomPatrol pages).
        /// </summary>
        public event EventHandler<RoomMobile> RoomSelected;

        /// <summary>
        /// Raised when the SelectAllRoomsCommand is executed, i.e. the user wants to show all rooms.
        /// </summary>
        public event EventHandler AllRoomsSelected;

        /// <summary>
        /// Raised when the floor contains no drawings, so it is impossible to select in drawing mode.
        /// </summary>
        public event EventHandler FloorContainsNoDrawings;

        /// <summary>
        /// The RoomMobile corresponding to the <see cref="SelectedRoomMasterID"/>.
        /// </summary>
        private RoomMobile SelectedRoom => Cache.GetRoom(SelectedRoomMasterID ?? 0);

        /// <summary>
        /// True if there is a room that is selected.
        /// </summary>
        public bool HasSelectedRoom => (SelectedRoomMasterID ?? 0) > 0;

        /// <summary>
        /// The name of the selected room, or "Unnamed room" if the name is missing.
        /// </summary>
        public string SelectedRoomName => !string.IsNullOrEmpty(SelectedRoom?.Name) ? SelectedRoom?.Name : "Unnamed room".T();

        /// <summary>
        /// The <see cref="RoomMobile.CategoryText"/> of the selected room.
        /// </summary>
        public string SelectedRoomDetail => SelectedRoom?.CategoryText;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public SelectRoomFromListViewModel(Building building)
        {
            // RefreshCommand and PullToRefreshCommand both end in Update(), which does nothing
            // while the cache is already updating.
            RefreshCommand = new Command(() =>
            {
                Update();
            });
            PullToRefreshCommand = new Command(PullToRefresh);
            // Handlers receive whatever GetRoom returns for the current ID, which is GetRoom(0)
            // when no room is selected.
            SelectRoomCommand = new Command(() => RoomSelected?.Invoke(this, SelectedRoom));
            SelectAllRoomsCommand = new Command(() => AllRoomsSelected?.Invoke(this, null));
            RetryCommand = new Command(RetryHandler);
            OrderBy = SortType.Descending;
            // The building is dereferenced below and in CacheChanged, so it must not be null.
            SelectedBuilding = building;
            // Handlers are attached before the cache update is started so a change raised by that
            // update is received. DisposeViewModel removes the same three.
            Cache.CacheChanged += CacheChanged;
            Cache.StatusChanged += CacheChanged;
            Cache.Failed += CacheFailed;
            Cache.UpdatePlacement(building.MasterID, 0);
            Cache.Update(true, true);
            SelectedRoomMasterID = selectedRoomMaster;
            this.PageTitle = L.T("Select room");
        }

        /// <summary>
        /// Updates the list with a forced cache update.
        /// </summary>
        private void PullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        /// <summary>
        /// Clears cache observers.
        /// </summary>
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= CacheChanged;
            Cache.Failed -= CacheFailed;
            Cache.StatusChanged -= CacheChanged;
        }

        /// <summary>
        /// Creates all rooms from cache and updates the <see cref="ViewModelSearchable{RoomItem}.Items"/>. Also scrolls to current room.
        /// </summary>
        private void CacheChanged(object sender, object e)
        {
            // Checked marks the selected room. "All rooms" is checked only for an ID of 0 or less:
            // a null ID compares false with <=, so with nothing selected no row is checked.
            var roomItems = new ObservableCollection<RoomItem>(Cache.CurrentRooms.Select(x => RoomItem.From(x, SelectedRoomMasterID == x.MasterID)));
            // With no rooms the list stays empty, so no lone "All rooms" row appears.
            if (roomItems.Any()) roomItems.Insert(0, new RoomItem { BuildingMasterId = SelectedBuilding.MasterID, Checked = SelectedRoomMasterID <= 0, Name = "All rooms".T() });
            Items = roomItems;
            UpdateBusy();
            // HasScrolledToRow is never reset, so only the first cache change that finds the
            // selected room scrolls. Later changes leave the scroll position alone.
            if (SelectedRoomMasterID > 0 && !HasScrolledToRow)
            {
                // The index comes from SearchedItems, the filtered and ordered list the view
                // shows, so it matches the visible row rather than the position in Items. The cast
                // requires SearchedItems to be an ObservableCollection<RoomItem>.
                var items = (ObservableCollection<RoomItem>)SearchedItems;
                for (var i = 0; i < items.Count; i++)
                {
                    if (items[i].MasterID != SelectedRoomMasterID) continue;
                    HasScrolledToRow = true;
                    ScrollToRow?.Invoke(this, i);
                    break;
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Updates busy state.
        /// </summary>
        private void CacheFailed(object sender, EventArgs eventArgs)
        {
            UpdateBusy();
        }

        /// <summary>
        /// Updates the cache.
        /// </summary>
        public void Update(bool loadFromCache = false)
        {
            // A request made while the cache is updating is dropped, not queued.
            if (Cache.Updating) return;
            // The cache update runs on a worker thread. The UpdateBusy call below runs at once, so
            // the loading state is set before the update finishes.
            Task.Run(() =>
            {
                try
                {
                    Cache.Update(loadFromCache, force: true);
                    // With CurrentRooms null, !null == true is false, so NoData becomes true only
                    // for an existing empty list. For example, an empty list gives Any() false,
                    // then !false is true, so NoData is true.
                    NoData = !Cache.CurrentRooms?.Any() == true;
                }
                catch
                {
                    // Exceptions from the update are caught here, so the faulted continuation
                    // below only sees errors thrown by UpdateBusy inside this catch.
                    UpdateBusy();
                }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
            UpdateBusy();
        }
        /// <summary>
        /// Updates <see cref="ViewModelBase.IsBusy"/> and <see cref="ViewModelBase.NoData"/> and <see cref="ViewModelBase.StatusText"/>.
        /// </summary>
        private void UpdateBusy()
        {
            UpdateNoData(Cache, showLoading: true, dataName: L.T("No rooms"));
        }
        /// <summary>
        /// Called on retry button click.
        /// </summary>
        private void RetryHandler()
        {
            Update();
        }

        /// <summary>
        /// Determines whether the room item contains any of the search words that were supplied as arguments to the search string.
        /// </summary>
        protected override bool IncludeItem(string searchString, RoomItem item)
        {
            // The search covers name, category and floor text.
            return CalbedexUtil.ContainsWords(searchString, item.Name, item.CategoryText, item.FloorText);
        }

        protected override string GetOrderByString(RoomItem item)
        {
            // Items with MasterID 0 get an empty sort key whatever their name. A null item or null
            // name also gives "".
            if (item?.MasterID == 0) return "";
            return item?.Name ?? "";
        }

        /// <summary>
        /// SelectedRoomName and SelectedRoomDetail read the cache, so they can change without the
        /// ID changing. That is why this also runs after every list rebuild.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("HasSelectedRoom");
            OnPropertyChanged("SelectedRoomName");
            OnPropertyChanged("SelectedRoomDetail");
        }

        /// <summary>
        /// Detaches the same handlers as DisposeViewModel. Removing a handler that is not attached
        /// has no effect, so calling both does not throw.
        /// </summary>
        public void Dispose()
        {
            if (Cache != null)
            {
                Cache.CacheChanged -= CacheChanged;
                Cache.Failed -= CacheFailed;
                Cache.StatusChanged -= CacheChanged;
            }
        }
    }
}
