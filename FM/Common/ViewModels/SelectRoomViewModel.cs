using System;
using System.Collections.Generic;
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
    /// Room picker for one building that shows either a list or a drawing (ViewMode). When
    /// PositionSelectable is true, it also tracks a 2D map position. The floor comes from Selection
    /// and the room list from RoomReportCache.
    /// </summary>
    public class SelectRoomViewModel : ViewModelSearchable<RoomItem>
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

        private ICommand _SelectPositionCommand;
        public ICommand SelectPositionCommand
        {
            get => _SelectPositionCommand;
            private set
            {
                if (Equals(_SelectPositionCommand, value)) return;
                _SelectPositionCommand = value;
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

        public bool ShowSegmentedControl =>!WS.IsHelpDesk;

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
        /// This is a public field. The constructor replaces it when a selection is passed in, so
        /// the caller and this view model then share one BimSelection.
        /// </summary>
        public BimSelection Selection = new BimSelection();
        public string FloorName => Selection.FloorFM?.Name ?? L.T("All floors");

        private RoomListType _viewMode = RoomListType.List;

        public RoomListType ViewMode
        {
            get { return _viewMode; }
            set
            {
                if (_viewMode == value)
                    return;
                _viewMode = value;
                OnPropertyChanged();
                // Entering drawing mode asks the view to load the drawing. When no drawing is
                // known, -1 is sent, so handlers must accept it.
                if (ViewMode == RoomListType.Drawing)
                {
                    DrawingSelected?.Invoke(this, Selection?.DrawingInfo?.DrawingMasterID ?? -1);
                }

                // The title depends on ViewMode, so it is recomputed on every mode change.
                PageTitle = GetTitle();
            }
        }


        public bool ShowStatusLabel
        {
            get => _ShowStatusLabel;
            set
            {
                if (_ShowStatusLabel == value) return;
                _ShowStatusLabel = value;
                OnPropertyChanged();
            }
        }
        private bool _ShowStatusLabel;

        public string StatusLabel
        {
            get => _StatusLabel;
            set
            {
                if (string.Equals(_StatusLabel, value, StringComparison.Ordinal)) return;
                _StatusLabel = value;
                OnPropertyChanged();
            }
        }
        private string _StatusLabel;

        public string StatusDetail
        {
            get => _StatusDetail;
            set
            {
                if (string.Equals(_StatusDetail, value, StringComparison.Ordinal)) return;
                _StatusDetail = value;
                OnPropertyChanged();
            }
        }
        private string _StatusDetail;

        public bool ShowRetryButton
        {
            get => _ShowRetryButton;
            set
            {
                if (_ShowRetryButton == value) return;
                _ShowRetryButton = value;
                OnPropertyChanged();
            }
        }
        private bool _ShowRetryButton;

        public Color PageStatusBackgroundColor
        {
            get => _PageStatusBackgroundColor;
            set
            {
                if (EqualityComparer<Color>.Default.Equals(_PageStatusBackgroundColor, value)) return;
                _PageStatusBackgroundColor = value;
                OnPropertyChanged();
            }
        }
        private Color _PageStatusBackgroundColor;

        public bool TileIsReady
        {
            get => _TileIsReady;
            set
            {
                if (_TileIsReady == value) return;
                _TileIsReady = value;
                OnPropertyChanged();
            }
        }
        private bool _TileIsReady;

        /// <summary>
        /// The RoomMasterID for the selected room. Changes will be notified.
        /// </summary>
        public int? SelectedRoomMasterID
        {
            get => selectedRoomMaster;
            set
            {
                if (SelectedRoomMasterID == value) return;
                selectedRoomMaster = value;
                OnPropertyChanged();
                UpdateUI();
                OnPropertyChanged("SelectedRoom");
                OnPropertyChanged("SelectedRoomName");
                OnPropertyChanged("SelectedRoomDetail");
                OnPropertyChanged("SelectedRoomDetailNotEmptyString");
                OnPropertyChanged("HasSelectedRoom");
                OnPropertyChanged("IsOutside");
                OnPropertyChanged("IsRoomSelected");
            }
        }
        private int? selectedRoomMaster;

        /// <summary>
        /// The 2D-position for the selected room. Used if there is no selected RoomMasterID.
        /// </summary>
        public Double2? SelectedPosition
        {
            get => _SelectedPosition;
            set
            {
                // Assigning null clears the position. UpdateUI then re-raises the room properties
                // too, because IsOutside and IsRoomSelected combine both.
                if (_SelectedPosition == value) return;
                _SelectedPosition = value;
                OnPropertyChanged("HasSelectedPosition");
                OnPropertyChanged("IsOutside");
                OnPropertyChanged("IsRoomSelected");
                OnPropertyChanged();
                UpdateUI();
            }
        }
        private Double2? _SelectedPosition;

        /// <summary>
        /// Raised when the view should be centered on a position, for example because the user has selected a 2D-position on a map.
        /// </summary>
        public event EventHandler<RoomMobileAndMapPos> PositionSelected;

        /// <summary>
        /// Raised when a drawing is selected so the view can load a new drawing view.
        /// </summary>
        public event EventHandler<int> DrawingSelected;

        /// <summary>
        /// Raised when the user clicks the a button to select the floor on a page where there is a bottom panel with "SelectedRoom" and a corresponding button (RoomPatrol pages).
        /// </summary>
        public event EventHandler SelectFloorClicked;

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
        /// True if there is a position that is selected.
        /// </summary>
        public bool HasSelectedPosition => SelectedPosition?.IsValid() == true;

        /// <summary>
        /// True iff the position selectable is true, there is a position, but no room.
        /// </summary>
        public bool IsOutside => HasSelectedPosition && !HasSelectedRoom;

        /// <summary>
        /// True iff the position selectable is false and a room is selected or the position selectable is true and a real room or position is selected.
        /// </summary>
        public bool IsRoomSelected => (!PositionSelectable || HasSelectedPosition) && HasSelectedRoom;

        /// <summary>
        /// If true, a 2D map is shown, and a position must first be selected.
        /// </summary>
        public bool PositionSelectable
        {
            get => _PositionSelectable;
            set
            {
                if (_PositionSelectable == value) return;
                _PositionSelectable = value;
                // IsRoomSelected reads this flag, so it is re-raised here.
                OnPropertyChanged("IsRoomSelected");
                OnPropertyChanged();
            }
        }
        private bool _PositionSelectable;

        /// <summary>
        /// <see cref="RoomMobile.CategoryText"/> != "" for the selected room.
        /// </summary>
        public bool SelectedRoomDetailNotEmptyString => SelectedRoomDetail != string.Empty;

        /// <summary>
        /// The name of the selected room, or "Unnamed room" if the name is missing.
        /// </summary>
        public string SelectedRoomName => !string.IsNullOrEmpty(SelectedRoom?.Name) ? SelectedRoom?.Name : "Unnamed room".T();

        /// <summary>
        /// The <see cref="RoomMobile.CategoryText"/> of the selected room.
        /// </summary>
        public string SelectedRoomDetail => SelectedRoom?.CategoryText;

        public bool DrawingIsBusy
        {
            get
            {
                return _DrawingIsBusy;
            }
            set
            {
                if (_DrawingIsBusy == value)
                    return;
                _DrawingIsBusy = value;
                OnPropertyChanged();

            }
        }
        private bool _DrawingIsBusy;
        /// <summary>
        /// A FloorFM with FloorNumber -1000 is treated the same as no floor.
        /// </summary>
        public bool NoFloorSelected =>
            Selection?.FloorFM == null || Selection?.FloorFM?.FloorNumber == -1000;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public SelectRoomViewModel(int buildingMasterId, int selectedRoomMaster, Double2? mapPos, bool positionSelectable = false, BimSelection selection = null)
        {
            if (selection != null) Selection = selection;
            // The label stays visible until the first non-empty room list arrives. CacheChanged
            // hides it, and nothing in this class shows it again.
            StatusLabel = L.T("No floor selected");
            ShowStatusLabel = true;
            PositionSelectable = positionSelectable;
            RefreshCommand = new Command(() => Update());
            PullToRefreshCommand = new Command(PullToRefresh);
            SelectFloorCommand = new Command(() => SelectFloorClicked?.Invoke(this, EventArgs.Empty));
            SelectRoomCommand = new Command(() => RoomSelected?.Invoke(this, SelectedRoom));
            SelectAllRoomsCommand = new Command(() => AllRoomsSelected?.Invoke(this, null));
            // SelectedPosition.Value throws when no position is set, so this command is valid only
            // while HasSelectedPosition is true. Drawing and floor IDs fall back to -1.
            SelectPositionCommand = new Command(() => PositionSelected?.Invoke(this, new RoomMobileAndMapPos
            {
                RoomMobile = SelectedRoom,
                MapX = SelectedPosition.Value.X,
                MapY = SelectedPosition.Value.Y,
                DrawingMasterID = Selection?.DrawingInfo?.DrawingMasterID ?? -1,
                FloorMasterID = Selection?.FloorFM?.MasterID ?? -1
            }));
            RetryCommand = new Command(RetryHandler);


            OrderBy = SortType.Descending;
            if (Selection != null) Selection.BuildingFM = BuildingCache.Instance.GetBuilding(buildingMasterId);
            var floorMasterId = 0;
            // Without a user config the floor ID stays 0.
            if (UserConfig.Instance != null) floorMasterId = UserConfig.Instance.LastUsedFloorMasterID;
            var room = RoomReportCache.Instance.GetRoom(selectedRoomMaster);
            // A floor already present in a passed-in Selection is kept. Otherwise the selected
            // room's floor wins over the last used floor, and floorMasterId follows it so the
            // cache below uses the same floor.
            if (Selection != null && Selection.FloorFM == null)
            {
                if (room == null)
                {
                    Selection.FloorFM = FloorCache.Instance.GetFloor(floorMasterId);
                }
                else
                {
                    floorMasterId = room.FloorMasterId;
                    Selection.FloorFM = FloorCache.Instance.GetFloor(room.FloorMasterId);
                }
                
            }

            // Handlers are attached before the update starts so its first change is received.
            Cache.CacheChanged += CacheChanged;
            Cache.StatusChanged += CacheChanged;
            Cache.Failed += CacheFailed;
            Cache.UpdatePlacement(buildingMasterId, floorMasterId);
            Cache.Update(true, true);

            SelectedRoomMasterID = selectedRoomMaster;
            // A map position of (0,0) is treated as no position, so HasSelectedPosition is false
            // for it.
            SelectedPosition = (mapPos == null || mapPos == new Double2(0, 0)) ? null : mapPos;
        }

        private string GetTitle()
        {
            // In drawing mode without a floor, the title asks for one. Otherwise it shows the
            // floor name, or "All floors" when Selection has no floor.
            if (ViewMode == RoomListType.Drawing && NoFloorSelected)
                return L.T("Select floor");
            return FloorName;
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
            var roomItems = new ObservableCollection<RoomItem>(Cache.CurrentRooms.Select(x => RoomItem.From(x, SelectedRoomMasterID == x.MasterID)));
            if (roomItems.Any())
            {
                // BuildingMasterId is -1 when Selection has no building.
                roomItems.Insert(0, new RoomItem { BuildingMasterId = Selection?.BuildingFM?.MasterID ?? -1, Checked = SelectedRoomMasterID <= 0, Name = "All rooms".T() });
                // Once rooms are listed, the status label is hidden and is not shown again from
                // here.
                ShowStatusLabel = false;
            }

            Items = roomItems;
            UpdateBusy();
            // The view scrolls to the selected room at most once, because HasScrolledToRow is
            // never reset.
            if (SelectedRoomMasterID > 0 && !HasScrolledToRow)
            {
                // The index is taken from SearchedItems, the filtered and ordered list the view
                // shows, so it matches the visible row.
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
            Task.Run(() =>
            {
                // Exceptions are caught here, so the faulted continuation only sees errors thrown
                // by UpdateBusy inside the catch.
                try { Cache.Update(loadFromCache, force: true); } catch { UpdateBusy(); }
            }).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
            // This runs immediately, before the worker-thread update completes, so the loading
            // state is set at once.
            UpdateBusy();
        }
        /// <summary>
        /// Updates <see cref="ViewModelBase.IsBusy"/> and <see cref="ViewModelBase.NoData"/> and <see cref="ViewModelBase.StatusText"/>.
        /// </summary>
        public void UpdateBusy()
        {
            // NoData is always false in drawing mode. In list mode it is true only for an existing
            // empty list: a null CurrentRooms gives false.
            NoData = !Cache.CurrentRooms?.Any() == true && ViewMode == RoomListType.List;
            UpdateNoData(Cache, showLoading: true, dataName: L.T("No rooms"));
        }
        /// <summary>
        /// Called on retry button click.
        /// </summary>
        private void RetryHandler()
        {
            // Retry repeats the load for the current mode: the drawing request in drawing mode,
            // the cache update in list mode.
            switch (ViewMode)
            {
                case RoomListType.Drawing:
                    DrawingSelected?.Invoke(this, Selection?.DrawingInfo?.DrawingMasterID ?? -1);
                    break;
                case RoomListType.List:
                    Update();
                    break;
                default:
                    // Any ViewMode other than Drawing or List throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Determines whether the room item contains any of the search words that were supplied as arguments to the search string.
        /// </summary>
        protected override bool IncludeItem(string searchString, RoomItem item)
        {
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
        /// Both setters call this, because IsOutside and IsRoomSelected depend on room and position
        /// together.
        /// </summary>
        private void UpdateUI()
        {
            OnPropertyChanged("SelectedPosition");
            OnPropertyChanged("IsRoomSelected");
            OnPropertyChanged("IsOutside");
            OnPropertyChanged("HasSelectedPosition");
            OnPropertyChanged("HasSelectedRoom");
            OnPropertyChanged("SelectedRoomName");
            OnPropertyChanged("SelectedRoomDetail");
        }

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
