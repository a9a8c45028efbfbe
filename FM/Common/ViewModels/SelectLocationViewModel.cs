/*
 * Base model for picking a location on a map. The requested selection type is folded into one of a
 * few kinds, which decide whether buildings, lots or both are shown. Initialize subscribes to the
 * chosen caches, builds map entries from what is cached, starts cache updates and then checks
 * location permission. Each cache change rebuilds the entries, sets IsBusy while any shown cache
 * is updating, and passes non-empty entry lists to MapEntriesChanged. Selection state is a
 * building, a lot and a position, with display texts derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Controls;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class SelectLocationViewModel : ViewModelBase
    {
        public event EventHandler MyLocationClicked;
        public event EventHandler ListModeClicked;
        public event EventHandler SelectBuildingClicked;
        public event EventHandler SelectLocationClicked;
        public event EventHandler ToggleMapClicked;
        public event EventHandler<List<MapEntry>> MapEntriesChanged;

        public SelectLocationPageSettings Settings { get; }
        public SelectLocationType SelectLocationType { get; }
        public LocationContext LocationContext => Settings.LocationContext;

        public ICommand MyLocationClickedCommand { get; }
        public ICommand ListModeClickedCommand { get; }
        public ICommand ToggleMapClickedCommand { get; }
        public ICommand SelectBuildingCommand { get; }
        public ICommand SelectLocationCommand { get; }

        public List<MapEntry> MapEntries { get; private set; } = new List<MapEntry>();

        public SelectLocationViewModel(SelectLocationPageSettings settings)
        {
            Settings = settings;
            // For example, Site gives OnlyBuilding, MapLot gives LotAndGPS and Location gives GPS.
            // BuildingLotAndGps and AutoNearest pass through unchanged, and they are the only
            // kinds that show both buildings and lots, while GPS shows neither.
            SelectLocationType = KindOf(settings.Type);
            PageTitle = SelectLocationType == SelectLocationType.OnlyBuilding ? L.T("Select building") : L.T("Select location");

            MyLocationClickedCommand = new Command(() => MyLocationClicked?.Invoke(this, EventArgs.Empty));
            ListModeClickedCommand = new Command(() => ListModeClicked?.Invoke(this, EventArgs.Empty));
            ToggleMapClickedCommand = new Command(() => ToggleMapClicked?.Invoke(this, EventArgs.Empty));
            SelectBuildingCommand = new Command(() => SelectBuildingClicked?.Invoke(this, EventArgs.Empty));
            SelectLocationCommand = new Command(() => SelectLocationClicked?.Invoke(this, EventArgs.Empty));
        }

        static SelectLocationType KindOf(SelectLocationType type)
        {
            switch (type)
            {
                case SelectLocationType.Building:
                case SelectLocationType.Site:
                case SelectLocationType.OnSite:
                case SelectLocationType.SelectBuildingForAsset:
                    return SelectLocationType.OnlyBuilding;
                case SelectLocationType.Lot:
                case SelectLocationType.MapLot:
                    return SelectLocationType.LotAndGPS;
                case SelectLocationType.Location:
                    return SelectLocationType.GPS;
                default:
                    return type;
            }
        }

        #region Selection

        bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly == value) return;
                isReadOnly = value;
                OnPropertyChanged();
            }
        }

        bool locationAllowed;
        public bool LocationAllowed
        {
            get { return locationAllowed; }
            set
            {
                if (locationAllowed == value) return;
                locationAllowed = value;
                OnPropertyChanged();
            }
        }

        Building selectedBuilding;
        public Building SelectedBuilding
        {
            get { return selectedBuilding; }
            set
            {
                // Choosing a building also changes HasSelectedPosition, because a chosen building
                // hides the position.
                if (Equals(selectedBuilding, value)) return;
                selectedBuilding = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasSelectedBuilding));
                OnPropertyChanged(nameof(HasSelectedPosition));
            }
        }

        Lot selectedLot;
        public Lot SelectedLot
        {
            get { return selectedLot; }
            set
            {
                // A lot change refreshes the display texts, which prefer the lot over the
                // position.
                if (Equals(selectedLot, value)) return;
                selectedLot = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LocationName));
                OnPropertyChanged(nameof(LocationDetail));
            }
        }

        Double2? selectedPosition;
        public Double2? SelectedPosition
        {
            get { return selectedPosition; }
            set
            {
                if (selectedPosition == value) return;
                selectedPosition = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasSelectedPosition));
                OnPropertyChanged(nameof(LocationName));
                OnPropertyChanged(nameof(LocationDetail));
            }
        }

        public bool HasSelectedBuilding => SelectedBuilding != null;

        /// <summary>
        /// A position counts only while no building is chosen: with a building set and a position
        /// of (1, 2), this is false.
        /// </summary>
        public bool HasSelectedPosition => SelectedBuilding == null && SelectedPosition != null;

        /// <summary>
        /// Without a lot, the name is the localized "Selected position", even when no position is
        /// set.
        /// </summary>
        public string LocationName => SelectedLot?.NameAndAlternativeName ?? L.T("Selected position");

        /// <summary>
        /// With no lot, the detail is empty when there is no position, otherwise X and Y to five
        /// decimals; for example, (12.3456789, 55.1) gives "12.34568, 55.10000".
        /// </summary>
        public string LocationDetail => SelectedLot != null
            ? SelectedLot.CombinedLocationEstate
            : SelectedPosition == null ? "" : string.Format("{0:0.00000}, {1:0.00000}", SelectedPosition.Value.X, SelectedPosition.Value.Y);

        public string SelectBuildingText => L.T("Select building");

        public string LocationSelection => L.T("Select location");

        public string LoadingText => L.T("Loading locations...");

        #endregion

        #region Map entries

        bool ShowsBuildings => SelectLocationType == SelectLocationType.OnlyBuilding || SelectLocationType == SelectLocationType.BuildingLotAndGps || SelectLocationType == SelectLocationType.AutoNearest;

        bool ShowsLots => SelectLocationType == SelectLocationType.LotAndGPS || SelectLocationType == SelectLocationType.BuildingLotAndGps || SelectLocationType == SelectLocationType.AutoNearest;

        /// <summary>
        /// Callers cannot await this. LocationAllowed is set only after entries are built and
        /// updates started, and each call adds another set of cache handlers.
        /// </summary>
        public async void Initialize()
        {
            if (ShowsBuildings)
            {
                // Both data and status changes rebuild the entries, so IsBusy also follows the
                // start and end of an update.
                BuildingPolygonCache.Instance.CacheChanged += CacheChanged;
                BuildingPolygonCache.Instance.StatusChanged += CacheChanged;
            }
            if (ShowsLots)
            {
                LotCache.Instance.CacheChanged += CacheChanged;
                LotCache.Instance.StatusChanged += CacheChanged;
            }

            // Entries are built from current cache content before the updates start, so the map
            // shows cached data at once.
            UpdateMapEntries();

            if (ShowsBuildings)
                BuildingPolygonCache.Instance.Update();
            if (ShowsLots)
                LotCache.Instance.Update();

            LocationAllowed = await PermissionUtil.CheckPermission(Permission.Location);
        }

        void CacheChanged(object sender, EventArgs e)
        {
            UpdateMapEntries();
        }

        void UpdateMapEntries()
        {
            var entries = new List<MapEntry>();
            if (ShowsBuildings)
                entries.AddRange(BuildingPolygonCache.Instance.GetMapEntries(LocationContext));
            if (ShowsLots)
                entries.AddRange(LotCache.Instance.GetMapEntries(LocationContext));

            // MapEntries is replaced even when empty, but the event fires only for a non-empty
            // list, so listeners are not told when it becomes empty.
            MapEntries = entries;
            // For example, with lots shown and LotCache updating, the model is busy; the GPS kind
            // shows neither cache, so it is never busy here.
            IsBusy = (ShowsBuildings && BuildingPolygonCache.Instance.Updating) || (ShowsLots && LotCache.Instance.Updating);
            if (entries.Any())
                MapEntriesChanged?.Invoke(this, entries);
        }

        #endregion
    }
}
