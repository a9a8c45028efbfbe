/*
 * Lets the user pick a building, a lot or a GPS point on a map, then reports the choice through
 * SelectionFinishedHandler or a cancel through SelectionCancelledHandler. The constructor builds a
 * SelectLocationViewModel from the settings, routes its button events to this page and pre-selects
 * any given building, lot or position. The map control is only created on first appearance, half a
 * second later on the main thread. InitializeMap then centres it, listens for taps and loads the
 * view model's entries once. LocationHelper events move the map's current-location marker and may
 * auto-select the nearest building or lot. Monitoring starts on appearing and stops on
 * disappearing, and a flag keeps its handlers from being attached twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Controls;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Controls;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Common.Extensions;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BuildingMap = FM.Controls.BuildingMap;

namespace FM.Common.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectLocationPage : ExtendedContentPage
    {
        /// <summary>
        /// Raised with null event args from both CloseModal and OnBackButtonPressed.
        /// </summary>
        public event EventHandler SelectionCancelledHandler;

        /// <summary>
        /// Copied into the map only when DelayedInitialize creates it, so later changes don't reach
        /// an existing map.
        /// </summary>
        public uint ClusterColor = 0x99005588;
        public uint SelectedColor = 0x99FF0000;
        /// <summary>
        /// True while AnimateToCurrentLocation waits for a GPS fix, so repeated taps don't start a
        /// second request.
        /// </summary>
        private bool awaitingLocation;
        /// <summary>
        /// Null until DelayedInitialize runs; the location handlers check for null because they can
        /// fire before then.
        /// </summary>
        private BuildingMap CustomMap;

        /// <summary>
        /// Cleared by the constructor when a building or lot id is preselected, so incoming
        /// positions don't replace that choice.
        /// </summary>
        private bool ShouldAutoSelectNearestLocation = true;

        /// <summary>
        /// Lets StartLocationMonitoring and StopLocationMonitoring be called repeatedly without
        /// subscribing or unsubscribing twice.
        /// </summary>
        private bool LocationMonitoringStarted;
        
        private SelectLocationViewModel ViewModel;
        /// <summary>
        /// InitializeMap and AddEntriesToMap return early while this is false; ToggleMapClicked
        /// clears it briefly on purpose.
        /// </summary>
        private bool HasBeenInitialized;
        /// <summary>
        /// Receives the final choice; SelectionFinished stores the last used building before
        /// invoking it.
        /// </summary>
        public EventHandler<SelectedLocation> SelectionFinishedHandler;
        private bool IsModal;
        /// <summary>
        /// Starts false, so the first toggle switches to the Green tile type and the next back to
        /// Gray.
        /// </summary>
        private bool IsMapTilerTileProvider;
        /// <summary>
        /// Makes AddEntriesToMap run once per map; only ToggleMapClicked resets it.
        /// </summary>
        private bool EntriesHaveBeenAdded;

        public SelectLocationPage(SelectLocationPageSettings settings, int selectedId = 0,
            Double2? gpsPosition = null, bool modal = false, bool isReadOnly = false)
        {
            // Without settings, the page falls back to building, lot and GPS selection in the help
            // desk context.
            if (settings == null)
            {
                settings = new SelectLocationPageSettings(SelectLocationType.BuildingLotAndGps, LocationContext.HelpDesk)
                {
                    LotColor = 0xffffff,
                    SelectedLotColor = 0xffffff,
                    ShowSelectedLotName = true,
                    ZoomToBoundsForLot = false
                };
            }

            IsModal = modal;

            ViewModel = new SelectLocationViewModel(settings);
            ViewModel.MyLocationClicked += MyLocationClicked;
            ViewModel.ListModeClicked += ListModeClicked;
            ViewModel.SelectBuildingClicked += SelectBuildingClicked;
            ViewModel.SelectLocationClicked += SelectLocationClicked;
            ViewModel.MapEntriesChanged += MapEntriesChanged;
            ViewModel.ToggleMapClicked += ToggleMapClicked;

            ViewModel.IsReadOnly = isReadOnly;
            // The id means a building for OnlyBuilding and a lot for LotAndGPS; for other types it
            // is ignored and auto-selection stays on. Example: selectedId 12 with OnlyBuilding
            // selects cached building 12.
            if (selectedId > 0)
            {
                if (settings.Type == SelectLocationType.OnlyBuilding)
                {
                    ViewModel.SelectedBuilding = BuildingPolygonCache.Instance.GetBuilding(selectedId);
                    ShouldAutoSelectNearestLocation = false;
                }
                else if (settings.Type == SelectLocationType.LotAndGPS)
                {
                    ViewModel.SelectedLot = LotCache.Instance.GetLot(selectedId);
                    ShouldAutoSelectNearestLocation = false;
                }
            }

            if (gpsPosition != null)
            {
                ViewModel.SelectedPosition = gpsPosition;
            }

            // Set before InitializeComponent so the XAML bindings resolve against the view model
            // straight away.
            BindingContext = ViewModel;
            InitializeComponent();

            if (isReadOnly)
            {
                // Only clears items once InitializeComponent has created them; the iOS close
                // button is added afterwards and so survives read-only mode.
                ToolbarItems.Clear();
            }

            // Only modal pages on iOS get a left close button; it pops the modal and raises the
            // cancel event.
            if (IsModal && Device.RuntimePlatform == Device.iOS)
            {
                var closeButton = this.CreateCloseButton(new Command(CloseModal));
                closeButton.SetIsLeftBarButton(true);
                ToolbarItems.Add(closeButton);
            }

            ViewModel.Initialize();

            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
        } 

        private async void LocationPermissionUpdated(object sender, EventArgs e)
        {
            // Permission is checked once for the view model and again for the map, which is only
            // updated if it already exists.
            ViewModel.LocationAllowed = await PermissionUtil.CheckPermission(Permission.Location);

            if (CustomMap == null)
                return;

            CustomMap.LocationAllowed = await PermissionUtil.CheckPermission(Permission.Location);
        }

        /// <summary>
        /// Minor moves only update the marker and leave the camera where the user put it.
        /// </summary>
        private void MinorPositionChange(object sender, GeoPosition location)
        {
            if (CustomMap == null) return;
            CustomMap.CurrentLocation = new Double2(location.Latitude, location.Longitude);
        }

        /// <summary>
        /// Major moves also recentre at zoom 17 and may auto-select.
        /// </summary>
        private void MajorPositionChange(object sender, GeoPosition location)
        {
            if (CustomMap == null) return;
            CustomMap.CurrentLocation = new Double2(location.Latitude, location.Longitude);
            CustomMap.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
            if (ShouldAutoSelectNearestLocation)
            {
                AutoSelectNearestLocation(location);
            }
        }

        /// <summary>
        /// An existing selection is reselected on the map; otherwise the closest building or lot
        /// within radius 0.5 in the view model's context is used, and null is passed when none is
        /// found. The GPS type has no case, so nothing is selected there.
        /// </summary>
        private void AutoSelectNearestLocation(GeoPosition userGeoPos)
        {
            if (!LocationHelper.IsValidLocation(userGeoPos))
            {
                return;
            }

            switch (ViewModel.SelectLocationType)
            {
                case (SelectLocationType.OnlyBuilding):
                    if (ViewModel.SelectedBuilding?.MasterID > 0)
                    {
                        CustomMap?.SelectMapEntry(ViewModel.SelectedBuilding.MasterID);
                    }
                    else
                    {
                        var nearestBuildingMapEntry = BuildingPolygonCache.Instance.GetClosestBuilding(userGeoPos, 0.5, ViewModel.LocationContext);
                        CustomMap?.SelectMapEntry(nearestBuildingMapEntry?.MasterID);
                    }
                    break;
                case (SelectLocationType.BuildingLotAndGps):
                    var nearestBuilding = BuildingPolygonCache.Instance.GetClosestBuilding(userGeoPos, 0.5, ViewModel.LocationContext);
                    CustomMap?.SelectMapEntry(nearestBuilding?.MasterID);
                    break;
                case (SelectLocationType.LotAndGPS):
                    if (ViewModel.SelectedLot?.MasterID > 0)
                    {
                        CustomMap?.SelectMapEntry(ViewModel.SelectedLot.MasterID);
                    }
                    else
                    {
                        var nearestLot = LotCache.Instance.GetClosestLot(userGeoPos, 0.5, ViewModel.LocationContext);
                        CustomMap?.SelectMapEntry(nearestLot?.MasterID);
                    }
                    break;
            }
        }

        /// <summary>
        /// The first appearance starts delayed creation of the map; later appearances show the
        /// Android renderer again after OnDisappearing hid it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!HasBeenInitialized)
            {
                DelayedInitialize();
            }
            else
            {
                SetMapVisibility(true);
            }
        
            StartLocationMonitoring();
        }

        private async void DelayedInitialize()
        {
            // Waits 500 ms, then creates the map on the main thread, because views must be created
            // and added on the UI thread.
            await Task.Delay(500);
            Device.BeginInvokeOnMainThread(() =>
            {
                CustomMap = new BuildingMap
                {
                    GetEntryColor = GetEntryColor,
                    GetSelectedEntryColor = GetSelectedEntryColor,
                    ShouldZoomToBoundsForEntry = ShouldZoomToBoundsForEntry,
                    ClusterColor = ClusterColor,
                    LocationAllowed = ViewModel.LocationAllowed
                };
            
                // Every type except OnlyBuilding shows the GPS position.
                CustomMap.ShowGPSPosition = ViewModel.SelectLocationType == SelectLocationType.BuildingLotAndGps ||
                                            ViewModel.SelectLocationType == SelectLocationType.GPS ||
                                            ViewModel.SelectLocationType == SelectLocationType.LotAndGPS;

                // Spans both rows and columns of DrawingGrid; LowerChild puts the map behind the
                // other children so they stay visible on top of it.
                Grid.SetRowSpan(CustomMap, 2);
                Grid.SetRow(CustomMap, 0);
                Grid.SetColumnSpan(CustomMap, 2);
                Grid.SetColumn(CustomMap, 0);

                DrawingGrid.Children.Add(CustomMap);
                DrawingGrid.LowerChild(CustomMap);
                // Set before InitializeMap, which does nothing while the flag is false.
                HasBeenInitialized = true;
                InitializeMap();
            });
            return;
        }

        /// <summary>
        /// Takes the zoom-to-bounds choice for buildings and lots from the settings; any other
        /// entry type always zooms.
        /// </summary>
        private bool ShouldZoomToBoundsForEntry(MapEntry entry)
        {
            switch (entry.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Building:
                    return ViewModel.Settings.ZoomToBoundsForBuilding;
                case CalbedexFmObjectTypeEnum.Lot:
                    return ViewModel.Settings.ZoomToBoundsForLot;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Colours come from the settings by entry type; any other type gets 0.
        /// </summary>
        private uint GetEntryColor(MapEntry entry)
        {
            switch (entry.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Building:
                    return ViewModel.Settings.BuildingColor;
                case CalbedexFmObjectTypeEnum.Lot:
                    return ViewModel.Settings.LotColor;
                default:
                    return 0;
            }
        }

        private uint GetSelectedEntryColor(MapEntry entry)
        {
            switch (entry.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Building:
                    return ViewModel.Settings.SelectedBuildingColor;
                case CalbedexFmObjectTypeEnum.Lot:
                    return ViewModel.Settings.SelectedLotColor;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only the Android renderer is toggled; on other platforms this does nothing.
        /// </summary>
        private void SetMapVisibility(bool visible)
        {
            if (Device.RuntimePlatform == Device.Android)
                CustomMap?.SetRendererVisibility(visible);
        }

        private void StartLocationMonitoring()
        {
            if (LocationMonitoringStarted)
                return;

            LocationHelper.Instance.PermissionStatusUpdated += LocationPermissionUpdated;
            LocationHelper.Instance.MajorPositionChange += MajorPositionChange;
            LocationHelper.Instance.MinorPositionChange += MinorPositionChange;
            // Handlers are attached before monitoring starts, so no update raised at start goes
            // unhandled.
            LocationHelper.Instance.StartMonitoring(50);
            LocationMonitoringStarted = true;
        }

        private void StopLocationMonitoring()
        {
            if (!LocationMonitoringStarted)
                return;

            // The flag is cleared first so that a repeated call returns at the guard.
            LocationMonitoringStarted = false;
            LocationHelper.Instance.PermissionStatusUpdated -= LocationPermissionUpdated;
            LocationHelper.Instance.MajorPositionChange -= MajorPositionChange;
            LocationHelper.Instance.MinorPositionChange -= MinorPositionChange;
            LocationHelper.Instance.StopMonitoring();
        }

        /// <summary>
        /// Stops updates and hides the Android renderer before the base handling runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            StopLocationMonitoring();
            SetMapVisibility(false);
            base.OnDisappearing();
        }
        
        
        #region MapEntries
        
        /// <summary>
        /// The entries argument is ignored; AddEntriesToMap reads ViewModel.MapEntries and does
        /// nothing if the map is missing or already filled.
        /// </summary>
        private void MapEntriesChanged(object sender, List<MapEntry> entries)
        {
            AddEntriesToMap();
        }

        /// <summary>
        /// Centring and auto-selection run once before and once after the entries may have been
        /// loaded by AddEntriesToMap.
        /// </summary>
        private void InitializeMap()
        {
            if (!HasBeenInitialized) return;
            ZoomOrSelectNearestLocation();

            // ToggleMapClicked calls InitializeMap with HasBeenInitialized cleared, so the method
            // returns at its first line and this handler is attached only once.
            CustomMap.LocationSelected += OnLocationSelected;
            StartLocationMonitoring();

            // If the map doesn't have any pins
            if (!CustomMap.Buildings.Any() && !ViewModel.IsBusy)
            {
                // When the view model is busy or the map already has buildings, entries are left
                // for MapEntriesChanged to add later.
                AddEntriesToMap();
            }
            
            ZoomOrSelectNearestLocation();
        }

        /// <summary>
        /// An explicit selected position wins: it is marked and zoomed to at 20 unless a lot is
        /// selected. Otherwise a saved device position is shown at 17, with optional
        /// auto-selection. Without either, the view is left alone.
        /// </summary>
        private void ZoomOrSelectNearestLocation()
        {
            if (ViewModel.SelectedPosition != null)
            {
                CustomMap.SelectedLocation = ViewModel.SelectedPosition.Value;
                if (ViewModel.SelectedLot != null) return;
                CustomMap.AnimateTo(new MapPosition(ViewModel.SelectedPosition.Value, 20));
                return;
            }

            if (LocationHelper.SavedPosition?.IsAvailable ?? false)
            {
                CustomMap.CurrentLocation = new Double2(LocationHelper.SavedPosition.Latitude,
                    LocationHelper.SavedPosition.Longitude);
                CustomMap.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
                if (ShouldAutoSelectNearestLocation)
                {
                    AutoSelectNearestLocation(LocationHelper.SavedPosition);
                }
            }
        }

        /// <summary>
        /// The guards make this a one-shot per map, and the flag is set before loading so
        /// re-entrant calls stop too.
        /// </summary>
        private void AddEntriesToMap()
        {
            if(!HasBeenInitialized) return;
            if (EntriesHaveBeenAdded) return;
            EntriesHaveBeenAdded = true;

            switch (ViewModel.SelectLocationType)
            {
                case SelectLocationType.BuildingLotAndGps:
                    // Both caches are locked, buildings first, while the map reads the entries.
                    // The camera position is saved and restored so loading doesn't move it, and no
                    // entry is preselected (id 0).
                    lock (BuildingPolygonCache.Instance)
                    lock (LotCache.Instance)
                    {
                        var pos = CustomMap.Position;
                        CustomMap.Initialize(ViewModel.MapEntries, 0,
                            new Double2(LocationHelper.SavedPosition.Latitude,
                                LocationHelper.SavedPosition.Longitude));
                        CustomMap.Position = pos;
                    }

                    break;
                case SelectLocationType.OnlyBuilding:
                    lock (BuildingPolygonCache.Instance)
                    {
                        CustomMap.Initialize(ViewModel.MapEntries, ViewModel.SelectedBuilding?.MasterID,
                            new Double2(LocationHelper.SavedPosition.Latitude,
                                LocationHelper.SavedPosition.Longitude));
                        // Taps in this mode can only select buildings.
                        CustomMap.RestrictSelectionToBuildings = true;
                    }

                    break;
                case SelectLocationType.LotAndGPS:
                    lock (LotCache.Instance)
                    {
                        CustomMap.Initialize(ViewModel.MapEntries, ViewModel.SelectedLot?.MasterID,
                            new Double2(LocationHelper.SavedPosition.Latitude,
                                LocationHelper.SavedPosition.Longitude));
                    }

                    break;
            }

            // Does nothing if monitoring is already running, because of the
            // LocationMonitoringStarted guard.
            StartLocationMonitoring();
        }

        /// <summary>
        /// Rules are tried in order: building entry, then lot entry, then any entry by its first
        /// coordinate, then a bare map position, else everything is cleared. Example: in LotAndGPS,
        /// tapping building 5 fails the building rule, so the lot under the building's first
        /// coordinate is selected with the tap position.
        /// </summary>
        private void OnLocationSelected(object sender, BuildingMapSelection e)
        {
            if (ViewModel.IsReadOnly) return;
            var isBuildingSelectionAllowed = false;
            var isLotSelectionAllowed = false;
            var isGPSSelectionAllowed = false;
            switch (ViewModel.SelectLocationType)
            {
                case SelectLocationType.BuildingLotAndGps:
                    isBuildingSelectionAllowed = true;
                    isLotSelectionAllowed = true;
                    isGPSSelectionAllowed = true;
                    break;
                case SelectLocationType.OnlyBuilding:
                    isBuildingSelectionAllowed = true;
                    break;
                case SelectLocationType.LotAndGPS:
                    isLotSelectionAllowed = true;
                    isGPSSelectionAllowed = true;
                    break;
                case SelectLocationType.GPS:
                    isGPSSelectionAllowed = true;
                    break;
            }

            // Buildings need an ID above 0, whereas lots accept 0 (the test is > -1).
            if ((e.Entry?.ID > 0 && e.Entry.ObjectType == CalbedexFmObjectTypeEnum.Building) &&
                isBuildingSelectionAllowed)
            {
                ViewModel.SelectedBuilding = BuildingPolygonCache.Instance.GetBuilding(e.Entry.ID);
                // A building selection carries no point, so both the view model position and the
                // map marker are cleared.
                ViewModel.SelectedPosition = null;
                CustomMap.SelectedLocation = null;
                return;
            }

            if ((e.Entry?.ID > -1 && e.Entry.ObjectType == CalbedexFmObjectTypeEnum.Lot) && isLotSelectionAllowed)
            {
                ViewModel.SelectedBuilding = null;
                ViewModel.SelectedLot = LotCache.Instance.GetLot(e.Entry.ID);
                ViewModel.SelectedPosition = e.MapPosition;
                CustomMap.SelectedLocation = e.MapPosition;
                return;
            }

            // if selected entry has coordinates, try to find lot
            if (e.Entry != null && isGPSSelectionAllowed)
            {
                // The lot may be null when the entry's first coordinate lies outside every cached
                // lot.
                var lot = LotCache.Instance.GetLotFromPoint(e.Entry.Coordinates.First());
                ViewModel.SelectedBuilding = null;
                ViewModel.SelectedLot = lot;
                ViewModel.SelectedPosition = e.MapPosition;
                CustomMap.SelectedLocation = e.MapPosition;
                return;
            }

            // if map tap is at fallback, try to find lot
            if (e.MapPosition != null && isGPSSelectionAllowed)
            {
                var lot = LotCache.Instance.GetLotFromPoint(e.MapPosition.Value);
                ViewModel.SelectedBuilding = null;
                ViewModel.SelectedLot = lot;
                ViewModel.SelectedPosition = e.MapPosition;
                CustomMap.SelectedLocation = e.MapPosition;
                return;
            }

            // Reached when nothing allowed matches, e.g. tapping empty map in OnlyBuilding mode.
            ViewModel.SelectedBuilding = null;
            ViewModel.SelectedLot = null;
            ViewModel.SelectedPosition = null;
            CustomMap.SelectedLocation = null;
        }

        #endregion

        #region Commands    

        /// <summary>
        /// Reports only the building, then empties both HoldDescription texts.
        /// </summary>
        public async void SelectBuildingClicked(object sender, EventArgs args)
        {
            SelectionFinished(new SelectedLocation
            {
                SelectedBuilding = ViewModel.SelectedBuilding
            });
            HoldDescription.Description=string.Empty;
            HoldDescription.PlacementDescription=string.Empty;
        }

        /// <summary>
        /// Reports the lot together with the selected position.
        /// </summary>
        private void SelectLocationClicked(object sender, EventArgs args)
        {
            SelectionFinished(new SelectedLocation
            {
                SelectedLot = ViewModel.SelectedLot,
                SelectedPosition = ViewModel.SelectedPosition.Value
            });
            
        }

        private async void ListModeClicked(object sender, EventArgs args)
        {
            // The list page gets the same type and context and 0 as its id.
            var selectLocationFromListPage =
                new SelectLocationFromListPage(ViewModel.SelectLocationType, ViewModel.LocationContext,
                    0);
            selectLocationFromListPage.LocationSelected += SelectionFromListFinished;
            await Navigation.PushAsyncFixed(selectLocationFromListPage);
        }
        
        /// <summary>
        /// Pops the list page without waiting for it, then reports the list choice as if it came
        /// from the map.
        /// </summary>
        private void SelectionFromListFinished(object sender, SelectedLocation e)
        {
            
            Navigation.PopAsyncFixed();
            SelectionFinished(e);
        }

        /// <summary>
        /// Stores the building's MasterID as the last used one, when a user config exists, before
        /// the handler runs.
        /// </summary>
        private void SelectionFinished(SelectedLocation location)
        {
            if (location.SelectedBuilding != null && UserConfig.Instance != null)
            {
                UserConfig.Instance.LastUsedBuildingMasterID = location.SelectedBuilding.MasterID;
                UserConfig.Instance.Save();
            }
            SelectionFinishedHandler?.Invoke(this, location);
        }

        private void MyLocationClicked(object sender, EventArgs e)
        {
            AnimateToCurrentLocation();
        }

        /// <summary>
        /// Reads centre and zoom before switching tiles. InitializeMap then returns at once because
        /// the flag is cleared. Resetting EntriesHaveBeenAdded and restoring the flag lets
        /// AddEntriesToMap reload entries into the new map. The old view is restored only when a
        /// saved position is available.
        /// </summary>
        private void ToggleMapClicked(object sender, EventArgs e)
        {
            var centerLocation = CustomMap.TileRender.Center;
            var zoomlevel = CustomMap.TileRender.ZoomLevel;


            IsMapTilerTileProvider = !IsMapTilerTileProvider;
            if (IsMapTilerTileProvider)
            {
                CustomMap.ChangeMap(TileEngine.TileProvider.MapTilerTileProvider.Create(TileEngine.TileProvider.MapTilerTileProvider.Type.Green));
            }
            else
            {
                CustomMap.ChangeMap(TileEngine.TileProvider.MapTilerTileProvider.Create(TileEngine.TileProvider.MapTilerTileProvider.Type.Gray));
            }

            HasBeenInitialized = false;
            InitializeMap();
            EntriesHaveBeenAdded = false;
            HasBeenInitialized = true;
            AddEntriesToMap();
            if (LocationHelper.SavedPosition?.IsAvailable ?? false)
            {
                CustomMap.AnimateTo(new MapPosition(centerLocation, zoomlevel), false, 1);
            }
        }

        /// <summary>
        /// First jumps to the map's current location if the saved position is valid, then asks for
        /// a fresh fix with a 5 second timeout. It recentres again only when there was no saved
        /// position or the new fix differs from it by more than 0.5. Failures are ignored, and
        /// finally always clears awaitingLocation.
        /// </summary>
        private async void AnimateToCurrentLocation()
        {
            var locator = CrossGeolocator.Current;
            var myPos = LocationHelper.SavedPosition;
            if (myPos != null && LocationHelper.IsValidLocation(myPos.Latitude, myPos.Longitude))
            {
                // Animates to the map's current marker, not to myPos itself.
                CustomMap?.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
            }

            if (awaitingLocation || CustomMap == null || locator == null)
                return;

            awaitingLocation = true;

            try
            {

                var pos = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(5000));
                if (LocationHelper.IsValidLocation(pos))
                {
                    CustomMap.CurrentLocation = new Double2(pos.Latitude, pos.Longitude);
                    if (myPos == null ||
                        GeoPosition.Distance(pos.Latitude, pos.Longitude, myPos.Latitude, myPos.Longitude) > 0.5)
                    {
                        CustomMap.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                awaitingLocation = false;
            }
        }

        #endregion

        /// <summary>
        /// Pops the modal before raising the cancel event.
        /// </summary>
        private void CloseModal()
        {
            Navigation.PopModalAsyncFixed();
            SelectionCancelledHandler?.Invoke(this, null);
        }

        /// <summary>
        /// Cancellation is raised before the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            SelectionCancelledHandler?.Invoke(this, null);
            return base.OnBackButtonPressed();
        }
    }
}
