/*
 * Drives the asset folder screen by holding the current building, room and discipline filter,
 * pushing it into the shared asset folder cache, and raising FoldersReady with the cache's folders
 * whenever that cache reports a change. Placement changes go through UpdatePlacement, which saves
 * the last used ids, sets the building and then the room on the filter, fills in display names,
 * and refreshes the list if either changed. The constructor subscribes to the folder cache, outbox
 * and hierarchy cache events, and DisposeViewModel removes those subscriptions. Initialize
 * publishes the folders already cached and restores the last placement once the building cache
 * next changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Utilities;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Measurements.Caching;
using Xamarin.Forms;

using L = Common.Utilities.L;
using FM.Service;
using System.Windows.Input;
using FM.Common.Models;

namespace FMApp.Assets.ViewModels
{
    /// <summary>
    /// This is the main viewmodel. Which handles all handling of assets folders, and running operations on them.
    /// </summary>
    public class AssetMainViewModel : global::Common.ViewModels.ViewModelBase
    {
        public event EventHandler NewAsset;
        public event EventHandler<List<AssetFolder>> FoldersReady;
        public event EventHandler QrCodeClicked;


        /// <summary>
        /// Starts as a no-op command; the constructor replaces it with one that raises NewAsset.
        /// </summary>
        ICommand _NewWorkOrderCommand = new Command(() => { });
        public ICommand NewWorkOrderCommand
        {
            get { return _NewWorkOrderCommand; }
            private set
            {
                if (Equals(_NewWorkOrderCommand, value))
                    return;
                _NewWorkOrderCommand = value;
                OnPropertyChanged("NewWorkOrderCommand");
            }
        }

        ICommand _QrCodeClickedCommand;
        public ICommand QrCodeClickedCommand
        {
            get { return _QrCodeClickedCommand; }
            private set
            {
                if (Equals(_QrCodeClickedCommand, value))
                    return;
                _QrCodeClickedCommand = value;
                OnPropertyChanged("QrCodeClickedCommand");
            }
        }

        ICommand _SelectBuildingCommand;
        public ICommand SelectBuildingCommand
        {
            get { return _SelectBuildingCommand; }
            set
            {
                if (Equals(_SelectBuildingCommand, value))
                    return;
                _SelectBuildingCommand = value;
                OnPropertyChanged("SelectBuildingCommand");
            }
        }

        ICommand _SelectRoomCommand;
        public ICommand SelectRoomCommand
        {
            get { return _SelectRoomCommand; }
            set
            {
                if (Equals(_SelectRoomCommand, value))
                    return;
                _SelectRoomCommand = value;
                OnPropertyChanged("SelectRoomCommand");
            }
        }

        ICommand _SelectDisciplinesCommand;
        public ICommand SelectDisciplinesCommand
        {
            get { return _SelectDisciplinesCommand; }
            set
            {
                if (Equals(_SelectDisciplinesCommand, value))
                    return;
                _SelectDisciplinesCommand = value;
                OnPropertyChanged("SelectDisciplinesCommand");
            }
        }

        public bool BuildingSelected { get { return true; } }
        public bool ShowPositionSelection { get { return true; } }
        /// <summary>
        /// True only while the room name is the translated "All rooms" text, which the
        /// FilterRoomMasterId setter assigns for id 0; the FilterRoomName setter announces changes
        /// to this value.
        /// </summary>
        public bool ShowRoomListIcon { get { return FilterRoomName == L.T("All rooms"); } }
        /// <summary>
        /// True when no discipline names are shown; the FilterDisciplines setter announces changes
        /// to this value.
        /// </summary>
        public bool ShowDisciplinesListIcon { get { return FilterDisciplines == string.Empty || FilterDisciplines == null; } }
        public AssetFolderCache Cache { get { return UserCache.Instance.AssetFolderCache; } }
        /// <summary>
        /// Read from the settings on every access, and no change is ever announced for it.
        /// </summary>
        public bool QrButtonVisible => UserCache.Instance.Settings.IsPreventiveMaintenanceQrEnabled;

        AssetFilter _Filter = new AssetFilter();
        public AssetFilter Filter
        {
            get
            {
                return _Filter;
            }
            // The setter passes the new filter to the cache so later cache updates query with it.
            // The name properties it announces return their own stored fields, so they are not
            // recomputed from the new filter.
            set
            {
                if (Equals(_Filter, value))
                {
                    return;
                }
                _Filter = value;
                OnPropertyChanged("FilterUID");
                OnPropertyChanged("FilterBuildingMasterId");
                OnPropertyChanged("FilterRoomMasterId");
                OnPropertyChanged("DisciplineFilter");
                OnPropertyChanged("Filter");

                // Assign new filter to cache
                Cache.Filter = Filter;

				// Need also to fire these
				OnPropertyChanged("FilterBuildingName");
				OnPropertyChanged("FilterRoomName");
                OnPropertyChanged("FilterDisciplines");
            }
        }

        public string FilterUID
        {
            get
            {
                // With no filter, each read returns a fresh Guid, so two reads never match.
                // Otherwise building 12 with all rooms gives "12_0_". Disciplines are not part of
                // the key.
                return Filter == null ? Guid.NewGuid().ToString() : $"{Filter.BuildingMasterId}_{Filter.RoomMasterId}_";
            }
        }

		// We have one of these for each filter property we need to show in the filter view
		string _FilterBuildingName;
		public string FilterBuildingName
		{
			get
			{
				return _FilterBuildingName;
			}

			set
			{
				if (value == _FilterBuildingName) return;

				_FilterBuildingName = value;

				OnPropertyChanged("FilterBuildingName");
			}
		}

		string _FilterBuildingAddress;
		public string FilterBuildingAddress
		{
			get
			{
				return _FilterBuildingAddress;
			}

			set
			{
				if (value == _FilterBuildingAddress) return;

				_FilterBuildingAddress = value;

				OnPropertyChanged("FilterBuildingAddress");
			}
		}

		string _FilterRoomName;
		public string FilterRoomName
		{
			get
			{
				return _FilterRoomName;
			}

			set
			{
				if (value == _FilterRoomName) return;
				
				_FilterRoomName = value;

                OnPropertyChanged("ShowRoomListIcon");
                OnPropertyChanged("FilterRoomName");
			}
		}

		string _FilterRoomFloor;
		public string FilterRoomFloor
		{
			get
			{
				return _FilterRoomFloor;
			}

			set
			{
				if (value == _FilterRoomFloor) return;
				
				_FilterRoomFloor = value;

				OnPropertyChanged("FilterRoomFloor");
			}
		}


	    public int FilterBuildingMasterId
	    {
		    // The getter falls back to 0 without a filter, but the setter writes through Filter,
		    // so Filter must be non-null when assigning.
		    get => Filter?.BuildingMasterId ?? 0;
		    set
		    {
				// Check if value is different
				if (FilterBuildingMasterId == value)
					return;

				// Assign value to filter
			    Filter.BuildingMasterId = value;

				// Assign to cache
				Cache.FilterBuildingMasterId = value;

				// Get building
				Building building = BuildingCache.Instance.GetBuilding(value);
			    // When the building cache has no entry for the id, the name and address keep their
			    // previous values.
			    if (building != null)
			    {
					// Get building title from given masterid
					FilterBuildingName = building?.NameAndAlternativeName ?? "";
					FilterBuildingAddress = building?.Detail ?? "";

					// Notify
					OnPropertyChanged("FilterBuildingName");
					OnPropertyChanged("FilterBuildingAddress");

					// Change filter title
					OnPropertyChanged("FilterRoomName");
					OnPropertyChanged("FilterRoomFloor");
			    }

				// Notify new value
				OnPropertyChanged("FilterBuildingMasterId");
		    }
	    }

	    public int FilterRoomMasterId
	    {
		    // The getter falls back to 0 without a filter; the setter writes through Filter and
		    // needs it to be non-null.
		    get => Filter?.RoomMasterId ?? 0;

		    set
		    {
				// Check if value is different
				if (FilterRoomMasterId == value)
                    return;

                Filter.RoomMasterId = value;

                // Name and floor are cleared first. A positive id that is missing from the room
                // cache therefore leaves an empty name, which UpdatePlacement detects so it can
                // look the room up asynchronously.
                FilterRoomName = "";
                FilterRoomFloor = "";

				// Remember value since everything else should happen regardless of name found or not
				if (value == 0)
                    FilterRoomName = L.T("All rooms");
                else
                {
                    // A room found here is shown as "Name (AreaText)". Id 0 is shown as "All
                    // rooms", and a negative id leaves both fields empty.
                    RoomMobile room = FM.Rooms.Caching.RoomReportCache.Instance.GetRoom(value);
                    if (room != null)
                    {
						FilterRoomName = $"{room.Name} ({room.AreaText})";
						FilterRoomFloor = room.FloorText;
                    }
                }

                // Assign to cache
                Cache.FilterRoomMasterId = value;

				// Update names and numbers
				OnPropertyChanged("FilterRoomName");
				OnPropertyChanged("FilterRoomFloor");

				// Notify new value
				OnPropertyChanged("FilterRoomMasterId");
			}


	    }

        public bool AllowAddAsset { get { return UserCache.Instance.Settings.AllowEditBuildingParts; } }

		
		public Outbox<AssetAction> Outbox { get { return Outbox<AssetAction>.Instance; } }
		/// <summary>
		/// Recomputed on every read as the sum of both outboxes' action counts. For example, 2
		/// asset actions and 3 measurement actions give "5". Any exception yields an empty string.
		/// </summary>
		public String OutboxNumber
		{
			get
			{
				try
				{
					int assetActionCount = Outbox<AssetAction>.Instance.GetAllActions().Count;
					int measurementActionCount = Outbox<MeasurementAction>.Instance.GetAllActions().Count;
					return (assetActionCount + measurementActionCount).ToString();
				}
				catch (Exception)
				{
					return "";
				}
			}
		}

		public List<int> DisciplineFilter
        {
            // Without a filter, each read returns a new empty list.
            get { return Filter?.DisciplineMasterIDs ?? new List<int>(); }
            set
            {
                // List equality here is by reference, so a different list holding the same ids
                // still passes this check.
                if (Equals(DisciplineFilter, value))
                {
                    return;
                }

                // A null value is ignored. A value is also dropped, not stored, while the
                // hierarchy disciplines are not loaded; AssetHierarchyCache_CacheChanged reapplies
                // the saved selection once they are.
                if (value != null)
                {
                    if (UserCache.Instance.AssetHierarchyCache?.Disciplines != null)
                    {

                        Filter.DisciplineMasterIDs = value;

                        // Names follow the hierarchy's order, not the order of the ids. For
                        // example, ids [7, 3] that match disciplines A (id 3) and B (id 7) listed
                        // in that order give "A, B". Ids with no matching discipline stay in the
                        // filter but add no name.
                        var selectedDisciplines = FM.Common.Caching.UserCache.Instance.AssetHierarchyCache.Disciplines
                            .Where(d => value.Contains(d.MasterID)).ToList();
                        FilterDisciplines = String.Join(", ", selectedDisciplines.Select(mobile => mobile.Name).ToList());
                        OnPropertyChanged(nameof(DisciplineFilter));
                    }

                }
            }
        }


        string _FilterDisciplinesFirstLine;
        public string FilterDisciplinesFirstLine
        {
            get { return this._FilterDisciplinesFirstLine; }
            set
            {
                if (String.Equals(this._FilterDisciplinesFirstLine, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._FilterDisciplinesFirstLine = value;
                this.OnPropertyChanged("FilterDisciplinesFirstLine");
            }
        }

        string _filterDisciplines;

        public string FilterDisciplines

        {
            get
            {
                return _filterDisciplines;
            }
            set
            {
                if (value == _filterDisciplines) return;
                _filterDisciplines = value;
                OnPropertyChanged("ShowDisciplinesListIcon");
                // The first line simply mirrors the full joined text.
                FilterDisciplinesFirstLine =value;
                OnPropertyChanged("FilterDisciplines");
            }
        }



        public AssetMainViewModel()
        {
            PageTitle = L.T("Assets");

            PullToRefreshCommand = new Command(PullToRefresh);

            RefreshCommand = new Command(() => Update());

            NewWorkOrderCommand = new Command(() => NewAsset?.Invoke(this, EventArgs.Empty));

			QrCodeClickedCommand = new Command(() => QrCodeClicked?.Invoke(this, EventArgs.Empty));

			Outbox.Changed += OutboxChanged;
			// This is the same call Update makes when it is not minimal.
			Outbox.Fire(true);


			// Init folder cache
			Cache.Filter = Filter;
            // Bind
            Cache.CacheChanged += AssetFolderCache_CacheChanged;
            // Status changes use the same handler as content changes, so both recompute NoData and
            // republish the folders.
            Cache.StatusChanged += AssetFolderCache_CacheChanged;
            Cache.Failed += CacheFailed;

            // Sync filter on cache 
            UserCache.Instance.AssetHierarchyCache.CacheChanged += AssetHierarchyCache_CacheChanged;
        }

        /// <summary>
        /// A saved discipline selection can only be applied after disciplines have loaded, because
        /// the DisciplineFilter setter needs them. After applying it, the folder cache is refreshed
        /// so the results match the selection.
        /// </summary>
        private void AssetHierarchyCache_CacheChanged(object sender, EventArgs e)
        {

            var hierarchies = FM.Common.Caching.UserCache.Instance.AssetHierarchyCache?.Disciplines;
            if (hierarchies != null)
            {
                if (UserConfig.Instance?.LastSetDisciplines != null)
                {
                    DisciplineFilter = UserConfig.Instance.LastSetDisciplines;
                    Cache.Update(false, true);
                }
            }
        }


        /// <summary>
        /// The building cache handler added by Initialize removes itself on its first call.
        /// </summary>
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= AssetFolderCache_CacheChanged;
            Cache.StatusChanged -= AssetFolderCache_CacheChanged;
            Cache.Failed -= CacheFailed;
            Outbox.Changed -= OutboxChanged;
            UserCache.Instance.AssetHierarchyCache.CacheChanged -= AssetHierarchyCache_CacheChanged;
        }

		/// <summary>
		/// Call this after FoldersReady has subscribers; otherwise the first folder list is raised
		/// with no one listening.
		/// </summary>
		public void Initialize()
		{
			// Load from cache if there is any
			FoldersUpdated(Cache.Folders);
			BuildingCache.Instance.CacheChanged += SetBuilding_BuildingCacheChanged;
        }

		void SetBuilding_BuildingCacheChanged(object sender, EventArgs e)
		{
			// Select room if possible
			UpdatePlacement(UserConfig.Instance.LastUsedBuildingMasterID, UserConfig.Instance.LastUsedRoomMasterID);

			// Remove listener
			BuildingCache.Instance.CacheChanged -= SetBuilding_BuildingCacheChanged;
		}


		void PullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it or observe failures of the room
        /// lookup. Ids of 0 or less are not saved. Example: with building 5 and room 9 selected,
        /// calling (0, 0) keeps building 5, sets all rooms, and counts as changed because 9 differs
        /// from 0.
        /// </summary>
        public async void UpdatePlacement(int buildingMasterId, int roomMasterId)
        {

			// Save
			if (buildingMasterId > 0 && UserConfig.Instance != null) {
				UserConfig.Instance.LastUsedBuildingMasterID = buildingMasterId;
				UserConfig.Instance.Save();
			}

			// Save
			if (roomMasterId > 0 && UserConfig.Instance != null) {
				UserConfig.Instance.LastUsedRoomMasterID = roomMasterId;
				UserConfig.Instance.Save();
			}

			// Possible to select new building without selecting room first. Keep all or the previous
			var building = buildingMasterId > 0 ? buildingMasterId : FilterBuildingMasterId;
			var room = roomMasterId > 0 ? roomMasterId : 0;

			// Check if building or room has changed
			var changed = building != FilterBuildingMasterId || room != FilterRoomMasterId;
			
			FilterBuildingMasterId = building;
			// First reset
			FilterRoomMasterId = -1;
			// Then set to actual
			FilterRoomMasterId = room;

			// If building name has not been set, then do it now
			if(string.IsNullOrEmpty(FilterBuildingName))
			{
				// This fallback shows Name and Address, whereas the FilterBuildingMasterId setter
				// shows NameAndAlternativeName and Detail.
				var b = BuildingCache.Instance.GetBuilding(buildingMasterId);
				if(b != null)
				{
					FilterBuildingName = b.Name;
					FilterBuildingAddress = b.Address;

					// Change filter title
					OnPropertyChanged("FilterBuildingName");
					OnPropertyChanged("FilterBuildingAddress");

					// Change filter title
					OnPropertyChanged("FilterRoomName");
					OnPropertyChanged("FilterRoomFloor");
				}
			}

			// If room name has not been set, then do it now (e.g. on app start)
			if (FilterRoomMasterId > 0 && FilterRoomName == string.Empty)
			{
				// This runs only when the synchronous lookup left the name empty. The format adds
				// the room number in front, for example "101 Name (AreaText)".
				var r = await FM.Rooms.Caching.RoomReportCache.Instance.GetRoomAsync(FilterRoomMasterId);
				if (r != null)
				{
					FilterRoomName = $"{r.RoomNumber} {r.Name} ({r.AreaText})";
					FilterRoomFloor = r.FloorText;

					OnPropertyChanged("FilterRoomName");
					OnPropertyChanged("FilterRoomFloor");
				}
			}

			// Clear folder list in order to make visible what happens
			if (changed)
			{
				FoldersUpdated(new List<AssetFolder>());
				// If Update returns early because the view model is busy, the list stays empty
				// until the next cache change.
				Update(true);
			}
        }

        void AssetFolderCache_CacheChanged(object sender, object e)
        {
            UpdateBusy();

            FoldersUpdated(Cache.Folders);
        }

        void CacheFailed(object sender, EventArgs eventArgs)
        {
            UpdateBusy();
        }

        private void OutboxChanged(object sender, AssetAction assetAction)
		{
			OnPropertyChanged(nameof(OutboxNumber));
        }

        void FoldersUpdated(List<AssetFolder> folders)
        {
            FoldersReady?.Invoke(this, folders);
        }

        void UpdateBusy()
        {
            // NoData is true only for a non-null, empty folder list; a null list counts as having
            // data.
            NoData = Cache.Folders != null && !Cache.Folders.Any();

            UpdateNoData(Cache, false, L.T("No folders"));
        }


        /// <summary>
        /// A busy state skips everything. The minimal mode, which is the default, refreshes only
        /// the folder cache. Non-minimal also refreshes the layer field and hierarchy caches and
        /// passes true to Outbox.Fire.
        /// </summary>
        public void Update(bool loadFromCache = false, bool minimal = true)
        {
            if (IsBusy)
                return;

            if (!minimal)
            {
                LayerFieldCache.Instance.Update();
                UserCache.Instance.AssetHierarchyCache.Update();
            }
            Cache.Update(loadFromCache, true);

            // Send handling of assets in outbox
            Outbox.Fire(!minimal);

            UpdateBusy();
        }

        public AssetMobile GetNewAsset()
        {
            AssetMobile assetMobile = RpcUtilities.GetNewAsset();
            // Id 0 is stored when all rooms, or no building, is selected.
            assetMobile.RelatedBuildingMasterID = FilterBuildingMasterId;
            assetMobile.RelatedRoomMasterID = FilterRoomMasterId;
			return assetMobile;
        }

        /// <summary>
        /// Keeps the current location and discipline selection and narrows it to the folder's
        /// classification. The discipline id list is the same list object as the current filter's,
        /// so changing one changes the other.
        /// </summary>
        public AssetFilter CreateFilterForFolder(AssetFolder folder)
        {
            return new AssetFilter()
            {
                BuildingMasterId = Filter.BuildingMasterId,
                FloorMasterId = Filter.FloorMasterId,
                RoomMasterId = Filter.RoomMasterId,
                ClassificationCode = folder.ClassificationCode,
                ClassificationMasterID = folder.ClassificationMasterId,
                DisciplineMasterIDs = Filter.DisciplineMasterIDs
            };
        }
    }
}
