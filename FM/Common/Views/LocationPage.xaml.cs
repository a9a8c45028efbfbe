/*
 * Runs a map page that shows buildings and lots, draws registrations as text signs, and lets the
 * user pick a location, open details or create work orders, tickets and assets. The constructor
 * wires the view model's events and starts an async fetch of registrations into signPositions. The
 * map control is built only on first appearance, 500 ms late. After that, InitializeMap attaches
 * gesture handlers, AddEntriesToMap loads entries once, and the camera moves to the selection or
 * GPS fix. Location monitoring follows OnAppearing and OnDisappearing. A tap opens a callout of
 * nearby registrations, filtered by the same Filter that limits the map's signs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Common.Views;
using RalsaRo.Geometry2D;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Common.Extensions;
using Common.Models;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Controls;
using FM.PreventiveMaintenance.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.Common.Views;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using TileEngine.TileProvider;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GeoPosition = Common.Models.GeoPosition;
using Lot = FM.Common.Caching.Lot;
using Filter = FMApp.Common.Models.Filter;
using FMApp.Common.ViewModels;

namespace FM.Common.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationPage
	{
		#region Constructor

		public LocationPage()
		{
			// Starts in AutoNearest mode with a default context. Every view-model handler is
			// attached before ViewModel.Initialize runs, so events raised during initialization
			// reach this page.
			ViewModel = new LocationViewModel(new SelectLocationPageSettings(SelectLocationType.AutoNearest, default(LocationContext)));
			ViewModel.MyLocationClicked += MyLocationClicked;
			ViewModel.ToggleMapClicked += ToggleMapClicked;
			ViewModel.ListModeClicked += ListModeClicked;

			ViewModel.SelectBuildingClicked += SelectBuildingClicked;
			ViewModel.SelectLocationClicked += SelectLocationClicked;
			ViewModel.MapEntriesChanged += MapEntriesChanged;
			ViewModel.RefreshClicked += RefreshClicked;
			ViewModel.IsBusyChanged += ViewModel_IsBusyChanged;

			ViewModel.CreateOnBuildingClicked += OnCreateOnBuildingClicked;
			ViewModel.ClearFilterClicked += ViewModel_ClearFilterClicked;
			ViewModel.FilterClicked += ViewModel_FilterClicked;
			ViewModel.RegistrationsUpdated += ViewModel_RegistrationsUpdated;

			// The filter item cache is a shared singleton. Removing this page's handler before
			// adding it keeps at most one copy of the handler attached to the cache.
			UserCache.Instance.FilterItemCache.CacheChanged -= FilterItemCache_CacheChanged;
			UserCache.Instance.FilterItemCache.CacheChanged += FilterItemCache_CacheChanged;


			// BindingContext is set before InitializeComponent so XAML bindings resolve against
			// the view model from the start. UpdateRegistrations is not awaited, so signPositions
			// fills in later.
			BindingContext = ViewModel;
			InitializeComponent();
			ViewModel.Initialize();
			UpdateRegistrations();
		}

		private void ViewModel_IsBusyChanged(object sender, EventArgs e)
		{
			// AddEntriesToMap does nothing until the map exists, and it runs at most once per map.
			// Busy changes therefore only matter for the first load after the map is created.
			this.AddEntriesToMap();
		}

		private void RefreshClicked(object sender, EventArgs e)
		{
			UpdateRegistrations();
		}

		private void ViewModel_RegistrationsUpdated(object sender, EventArgs e)
		{
			UpdateRegistrations();
		}

		private async void ViewModel_FilterClicked(object sender, EventArgs e)
		{
			// Opens the filter page with the current Filter and object type. The result comes back
			// through FilterSelected.
			var filterPage = new FilterPage(Filter, FilterType.PlacementPage, ViewContentTypeEnum.LocationPage, null, ViewModel.ObjectTypeToDisplay);
			filterPage.FilterSelected += FilterSelected;
			await this.Navigation.PushAsyncFixed(filterPage);
		}

		private void ViewModel_ClearFilterClicked(object sender, EventArgs e)
		{
			// Replaces the filter with an empty one, hides the filter bar and re-fetches
			// registrations, all on the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				Filter = new Filter();
				ViewModel.ShowFilterBar = false;
				UpdateRegistrations();
			});
		}

		private void FilterSelected(object sender, FilterPageEventArgs e)
		{
			(sender as FilterPage).FilterSelected -= FilterSelected;
			// The handler detaches from the sender first, so one filter page can deliver only one
			// result. It then applies the chosen type and filter, pops the filter page and closes
			// any open callout.
			Device.BeginInvokeOnMainThread(() =>
			{
				ViewModel.ObjectTypeToDisplay = e.SelectedObjectType;
				Filter = e.Filter;
				this.Navigation.PopAsyncFixed();

				CloseCallout2D();
			});
		}

		private bool ShowButton()
		{
			// Returns false only when search text is set. The filter button and filter bar are
			// then set as opposites: text search shows the bar, and anything else shows the
			// button.
			if (!string.IsNullOrEmpty(Filter.SearchText))
			{
				return false;
			}

			return true;
		}

		private void FilterItemCache_CacheChanged(object sender, EventArgs e)
		{
			ViewModel.FilterText = FilterToString();
			ViewModel.ShowFilterButton = ShowButton();
			ViewModel.ShowFilterBar = !ShowButton();

			// Begins with all sign positions. When filter items exist, only signs whose master ID
			// matches an item the Filter includes are kept. Example: 5 signs with 2 of them
			// matching gives "2 results". A null or empty item list leaves all signs visible.
			var viewObjects = this.signPositions;
			var filterItems = UserCache.Instance.FilterItemCache.FilterItems;

			if (filterItems != null && filterItems.Any())
			{
				var selectedItems = filterItems.Where(item => Filter.IncludeItem(item)).ToList();

				viewObjects = new List<SignPosition>();

				foreach (SignPosition item in this.signPositions)
				{
					if (selectedItems.Any(x => x.CompareMasterID(item)))
					{
						viewObjects.Add(item);
					}
				}
			}

            ViewModel.FilterSubText = viewObjects.Count + " " + L.T("Results").ToLower();

            // CustomMap is null until the delayed initialization runs, hence the null-conditional
            // calls. The signs are passed to the map as (name, latitude/longitude, color) tuples.
            Device.BeginInvokeOnMainThread(() =>
            {
                CustomMap?.RequestRefresh();
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                var signs = viewObjects.Select(x => (x.Name, new Double2(x.Latitude, x.Longitude), x.Color)).ToList();
                CustomMap?.SetTextSigns(signs);
            });
        }



		/// <summary>
		/// Not awaited by any caller. The field is reassigned when the fetch completes, so code
		/// that reads signPositions before then sees the previous list.
		/// </summary>
		private async void UpdateRegistrations()
		{
			this.signPositions = await this.ViewModel.GetRegistrationItems();
		}

		private async void OnCreateOnBuildingClicked(object sender, EventArgs e)
		{
			// Offers only the types the user may edit. The ticket and work order options both
			// depend on AllowEditPreventiveMaintenance here.
			var types = new List<string>();

			if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
			{
				types.Add(L.T("Ticket"));
				types.Add(L.T("Work order"));
			}
			if (UserCache.Instance.Settings.AllowEditBuildingParts)
			{
				types.Add(L.T("Asset"));
			}

			// The action sheet returns the chosen localized label, and that label is compared with
			// the same localized strings. Cancel or dismissal matches none of them, so nothing is
			// created.
			var objectType = await this.DisplayActionSheet(L.T("Select object type"), L.T("Cancel"), null, types.ToArray());


			if (objectType == L.T("Work order"))
			{
				// Every branch reads SelectedBuilding.MasterID, so a building must be selected
				// when this handler fires.
				this.AddWorkOrder(this.ViewModel.SelectedBuilding.MasterID);
			}
			else if(objectType == L.T("Asset"))
			{
                this.AddAsset(this.ViewModel.SelectedBuilding.MasterID);
			}
			else if (objectType == L.T("Ticket"))
			{
				this.AddTicket(this.ViewModel.SelectedBuilding.MasterID);
			}
		}

		private async void AddTicket(int buildingMasterID)
		{
			// The ticket editor is built from the currently selected building and shown modally,
			// wrapped in a navigation page, with animation.
			var page = new EditTicketPage(this.ViewModel.SelectedBuilding);

			await this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true);
		}

		private void AddWorkOrder(int buildingMasterID = 0, Double2 mapPos = default(Double2))
		{
			// The order's latitude and longitude are set only when both coordinates are nonzero. X
			// becomes latitude and Y becomes longitude. The default (0,0) leaves the empty order's
			// location untouched.
			var item = RpcUtilities.GetEmptyWorkOrder();

			if (mapPos.X != 0 && mapPos.Y != 0)
			{
				item.Latitude = mapPos.X;
				item.Longitude = mapPos.Y;
			}

			var placement = new PlacementResponse();
			// Without a positive building ID the placement stays empty. With one, the building's
			// name is looked up in BuildingCache.
			if (buildingMasterID > 0)
			{
				placement = new PlacementResponse()
				{
					BuildingName = BuildingCache.Instance.GetBuilding(buildingMasterID).Name,
					BuildingMasterID = buildingMasterID
				};
			}

			var vm = new EditWorkOrderViewModel(item, WorkOrderMobileAction.New, null);
			vm.SetPlacement(placement);

			var page = new EditWorkOrderPage(vm);
			this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

			// close the popup to force the page navigation to work
			this.Navigation.PopPopupAsyncFixed();
		}

		private void AddAsset(int buildingMasterID = 0)
		{
			// The asset is linked to the given building ID, which defaults to 0 when none is
			// given.
			var item = RpcUtilities.GetNewAsset();

			item.RelatedBuildingMasterID = buildingMasterID;

			var page = new AddAssetPage(item, true, null, null);
			this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

			// close the popup to force the page navigation to work
			this.Navigation.PopPopupAsyncFixed();
		}



		#endregion

		#region Private properties


		/// <summary>
		/// Set while a GPS request is in flight, so AnimateToCurrentLocation never starts a second
		/// one.
		/// </summary>
		private bool awaitingLocation;

		/// <summary>
		/// Null until DelayedInitialize creates it on the main thread. Callers either null-check it
		/// or are gated by HasBeenInitialized.
		/// </summary>
		private BuildingMap CustomMap;

		/// <summary>
		/// Makes starting and stopping monitoring idempotent, so this page's handlers are attached
		/// to the LocationHelper singleton at most once.
		/// </summary>
		private bool LocationMonitoringStarted;
		private LocationViewModel ViewModel;
		/// <summary>
		/// Starts empty. Clearing or selecting a filter replaces the instance rather than changing
		/// it.
		/// </summary>
		private Filter Filter = new Filter();

		#endregion

		#region LocationMonitoring

		private async void LocationPermissionUpdated(object sender, EventArgs e)
		{
			// Permission is checked separately for the view model and for the map. The map is
			// updated only if it already exists.
			this.ViewModel.LocationAllowed = await PermissionUtil.CheckPermission(Permission.Location);

			if (this.CustomMap != null)
			{
				this.CustomMap.LocationAllowed = await PermissionUtil.CheckPermission(Permission.Location);
			}
		}

		private void MinorPositionChange(object sender, GeoPosition location)
		{
			if (CustomMap == null)
			{
				return;
			}

			// Small moves only update the position marker. The camera does not move.
			CustomMap.CurrentLocation = new Double2(location.Latitude, location.Longitude);
		}


		/// <summary>
		/// Copied into the new map in DelayedInitialize. Because this is a value, later changes to
		/// the field do not reach a map that already exists.
		/// </summary>
		public uint ClusterColor = 0x99005588;

		public uint SelectedColor = 0x99FF0000;

		private void MajorPositionChange(object sender, GeoPosition location)
		{
			if (CustomMap == null)
			{
				return;
			}

			// Large moves update the marker, animate the camera to the fix at zoom 17, and may
			// then auto-select a location.
			CustomMap.CurrentLocation = new Double2(location.Latitude, location.Longitude);
			CustomMap.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));

			if (ShouldAutoSelectNearestLocation)
			{
				AutoSelectNearestLocation(location);
			}
		}

		/// <summary>
		/// Controls whether position fixes and map-entry changes auto-select a location. It starts
		/// enabled.
		/// </summary>
		private bool ShouldAutoSelectNearestLocation = true;

		private void AutoSelectNearestLocation(GeoPosition userGeoPos)
		{
			// Ignores invalid positions. In Building or Lot mode, the view model's current
			// building or lot is re-selected, and a null ID is passed when nothing is selected.
			if(LocationHelper.IsValidLocation(userGeoPos))
			{ 
				switch (this.ViewModel.SelectLocationType)
				{
					case SelectLocationType.Building:
						CustomMap?.SelectMapEntry(this.ViewModel.SelectedBuilding?.MasterID);
						break;
					case SelectLocationType.Lot:
						CustomMap?.SelectMapEntry(this.ViewModel.SelectedLot?.MasterID);
						break;
					default:
					{
						// In other modes the order of preference is the selected building, then
						// the selected lot, then the lot closest to the user. GetClosestLot
						// receives .5 and the location context. If it finds no lot, null is
						// selected.
						if (this.ViewModel.SelectedBuilding?.MasterID > 0)
						{
							CustomMap?.SelectMapEntry(this.ViewModel.SelectedBuilding.MasterID);
						}
						else if (this.ViewModel.SelectedLot?.MasterID > 0)
						{
							CustomMap?.SelectMapEntry(this.ViewModel.SelectedLot.MasterID);
						}
						else
						{
							CustomMap?.SelectMapEntry(LotCache.Instance.GetClosestLot(userGeoPos, .5, this.ViewModel.LocationContext)?.MasterID);
						}

						break;
					}
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The map is created only on the first appearance. Later appearances re-show its
			// renderer, which only has an effect on Android.
			if (!HasBeenInitialized)
			{
				DelayedInitialize();
			}
			else
			{
				SetMapVisibility(true);
			}

			// Monitoring is started and registrations re-fetched on every appearance, including
			// the first.
			StartLocationMonitoring();
			UpdateRegistrations();
		}

		protected override void OnDisappearing()
		{
			// Reverses OnAppearing: stops location updates and hides the Android renderer while
			// the page is off screen.
			StopLocationMonitoring();
			SetMapVisibility(false);

			base.OnDisappearing();
		}

		private async void DelayedInitialize()
		{
			// let page transition run before initializing map to prevent map from flickering
			await Task.Delay(500);
			// The map is added across grid columns 0–2 and rows 0–2. It is then lowered behind the
			// other children so overlay controls stay on top.
			Device.BeginInvokeOnMainThread(() =>
			{
				this.CustomMap = new BuildingMap()
				{
					GetEntryColor = this.GetEntryColor,
					GetSelectedEntryColor = this.GetSelectedEntryColor,
					ShouldZoomToBoundsForEntry = this.ShouldZoomToBoundsForEntry,
					ClusterColor = ClusterColor,
					LocationAllowed = this.ViewModel.LocationAllowed
				};
				this.MainGrid.Children.Add(this.CustomMap, 0, 2, 0, 2);
				this.MainGrid.LowerChild(this.CustomMap);

				// HasBeenInitialized must be set before InitializeMap, which returns early while
				// it is false.
				HasBeenInitialized = true;
				CustomMap.TileProviderUpdated -= TileProviderUpdated;
				CustomMap.TileProviderUpdated += TileProviderUpdated;
				InitializeMap();
			});
		}

		private bool ShouldZoomToBoundsForEntry(MapEntry entry)
		{
			// Buildings and lots use the zoom-to-bounds settings. Every other entry type zooms to
			// its bounds.
			switch (entry.ObjectType)
			{
				case CalbedexFmObjectTypeEnum.Building:
					return this.ViewModel.Settings.ZoomToBoundsForBuilding;
				case CalbedexFmObjectTypeEnum.Lot:
					return this.ViewModel.Settings.ZoomToBoundsForLot;
				default:
					return true;
			}
		}

		private uint GetEntryColor(MapEntry entry)
		{
			// Buildings and lots take their colors from settings. Other entry types get 0.
			switch (entry.ObjectType)
			{
				case CalbedexFmObjectTypeEnum.Building:
					return this.ViewModel.Settings.BuildingColor;
				case CalbedexFmObjectTypeEnum.Lot:
					return this.ViewModel.Settings.LotColor;
				default:
					return 0;
			}
		}

		private uint GetSelectedEntryColor(MapEntry entry)
		{
			// Same mapping as GetEntryColor, but using the colors for selected entries.
			switch (entry.ObjectType)
			{
				case CalbedexFmObjectTypeEnum.Building:
					return this.ViewModel.Settings.SelectedBuildingColor;
				case CalbedexFmObjectTypeEnum.Lot:
					return this.ViewModel.Settings.SelectedLotColor;
				default:
					return 0;
			}
		}

		private void SetMapVisibility(bool visible)
		{
			// Only Android renderers are toggled. On other platforms, or when there is no map yet,
			// this does nothing.
			if (Device.RuntimePlatform == Device.Android)
			{
				CustomMap?.SetRendererVisibility(visible);
			}
		}

		private void StartLocationMonitoring()
		{
			if (LocationMonitoringStarted)
			{
				return;
			}

			// Subscribes to permission, major-move and minor-move events before starting the
			// helper with an argument of 50. The flag is set last.
			LocationHelper.Instance.PermissionStatusUpdated += LocationPermissionUpdated;
			LocationHelper.Instance.MajorPositionChange += MajorPositionChange;
			LocationHelper.Instance.MinorPositionChange += MinorPositionChange;
			LocationHelper.Instance.StartMonitoring(50);
			LocationMonitoringStarted = true;
		}

		private void StopLocationMonitoring()
		{
			if (!LocationMonitoringStarted)
			{
				return;
			}

			// The flag is cleared first, then every subscription made in StartLocationMonitoring
			// is removed and the helper is stopped.
			LocationMonitoringStarted = false;
			LocationHelper.Instance.PermissionStatusUpdated -= LocationPermissionUpdated;
			LocationHelper.Instance.MajorPositionChange -= MajorPositionChange;
			LocationHelper.Instance.MinorPositionChange -= MinorPositionChange;
			LocationHelper.Instance.StopMonitoring();
		}

		#endregion

		#region Map
		private void MapEntriesChanged(object sender, List<MapEntry> entries)
		{
			// Auto-selection after an entry change happens only while the full building polygon
			// load is still unfinished.
			RefreshEntriesOnMap();

			if (ShouldAutoSelectNearestLocation && !BuildingPolygonCache.Instance.FullBuildingLoadDone)
			{
				AutoSelectNearestLocation(LocationHelper.SavedPosition);
			}
		}

		private void RefreshEntriesOnMap()
		{
			// Does nothing before the map exists. Only AutoNearest, Building and Lot modes redraw.
			// SubArea and other modes leave the map unchanged.
			if (!HasBeenInitialized)
			{
				return;
			}

			switch (ViewModel.SelectLocationType)
			{
				case SelectLocationType.AutoNearest:
					// The cache singletons are locked while the map reads entries from them.
					// AutoNearest passes 0 as the selected ID. Building mode also limits selection
					// on the map to buildings.
					lock (BuildingPolygonCache.Instance)
					lock (LotCache.Instance)
					{
						CustomMap.RefreshBuildings(ViewModel.MapEntries, 0, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
					}
					break;
				case SelectLocationType.Building:
					lock (BuildingPolygonCache.Instance)
					{
						CustomMap.RefreshBuildings(ViewModel.MapEntries, ViewModel.SelectedBuilding?.MasterID, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
						CustomMap.RestrictSelectionToBuildings = true;
					}
					break;
				case SelectLocationType.Lot:
					lock (LotCache.Instance)
					{
						CustomMap.RefreshBuildings(ViewModel.MapEntries, ViewModel.SelectedLot?.MasterID, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
					}
					break;
			}

			// Has no effect if monitoring is already running.
			StartLocationMonitoring();
		}

		/// <summary>
		///     Setup the Map properties.
		/// </summary>
		private void InitializeMap()
		{
			// Handlers are removed before being added, so running this again on the same map does
			// not attach duplicates.
			if (!HasBeenInitialized)
			{
				return;
			}

			CustomMap.LocationSelected -= OnLocationSelected;
			CustomMap.LocationSelected += OnLocationSelected;
			CustomMap.Tapped -= CustomMap_Tapped;
			CustomMap.Tapped += CustomMap_Tapped;
			CustomMap.OtherThanTappedDetected -= this.CustomMap_OtherGestureDetected;
			CustomMap.OtherThanTappedDetected += this.CustomMap_OtherGestureDetected;

			StartLocationMonitoring();

			// Entries are added here only when the map is empty and the view model is idle.
			// Otherwise the IsBusyChanged handler adds them later.
			if (!CustomMap.Buildings.Any() && !this.ViewModel.IsBusy)
			{
				AddEntriesToMap();
			}

			this.UpdateRegistrations();

			ZoomOrSelectNearestLocation();
		}

		private void CustomMap_OtherGestureDetected(object sender, EventArgs e)
		{
			// Any gesture other than a tap, such as a pan or zoom, closes the callout.
			Device.BeginInvokeOnMainThread(() => CloseCallout2D());
		}

		private void TileProviderUpdated(object sender, EventArgs e)
		{
			// A new tile provider triggers a fresh fetch of registrations.
			UpdateRegistrations();
		}

		private void ZoomOrSelectNearestLocation()
		{
			// An existing selection takes priority. Its point is marked, and the camera zooms to
			// level 20 only when no lot is selected.
			if (ViewModel.SelectedPosition != null)
			{
				CustomMap.SelectedLocation = ViewModel.SelectedPosition.Value;

				if (ViewModel.SelectedLot == null)
				{
					CustomMap.AnimateTo(new MapPosition(ViewModel.SelectedPosition.Value, 20));
				}
			}
			else if (LocationHelper.SavedPosition?.IsAvailable ?? false)
			{
				// Without a selection, the camera falls back to the last saved GPS fix at zoom 17,
				// then auto-selection may run. If neither a selection nor a fix exists, the camera
				// stays where it is.
				CustomMap.CurrentLocation = new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude);
				CustomMap.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));

				if (ShouldAutoSelectNearestLocation)
				{
					AutoSelectNearestLocation(LocationHelper.SavedPosition);
				}
			}
		}

		/// <summary>
		/// One-shot guard for AddEntriesToMap. Only ToggleMapClicked resets it.
		/// </summary>
		private bool EntriesHaveBeenAdded;

		private void AddEntriesToMap()
		{
			if (!HasBeenInitialized)
			{
				return;
			}

			if (EntriesHaveBeenAdded)
			{
				return;
			}

			EntriesHaveBeenAdded = true;

			// Same mode mapping as RefreshEntriesOnMap, but calls Initialize instead of Refresh.
			// In AutoNearest mode the camera position is saved and restored around Initialize, so
			// loading entries does not move the view.
			switch(ViewModel.SelectLocationType)
			{
				case SelectLocationType.AutoNearest:
					lock (BuildingCache.Instance)
					lock (LotCache.Instance)
					{
						var mapPosition = CustomMap.Position;
						CustomMap.Initialize(ViewModel.MapEntries, 0, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
						CustomMap.Position = mapPosition;
					}
					break;
				case SelectLocationType.Building:
					lock (BuildingCache.Instance)
					{
						CustomMap.Initialize(ViewModel.MapEntries, ViewModel.SelectedBuilding?.MasterID, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
						CustomMap.RestrictSelectionToBuildings = true;
					}
					break;
				case SelectLocationType.Lot:
					lock (LotCache.Instance)
					{
						CustomMap.Initialize(ViewModel.MapEntries, ViewModel.SelectedLot?.MasterID, new Double2(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude));
					}
					break;
			}

			StartLocationMonitoring();
		}

		private void OnLocationSelected(object sender, BuildingMapSelection e)
		{
			var isBuildingMode = false;
			var isLotMode = false;
			var isAutoNearestMode = false;

			// Mode flags: AutoNearest allows buildings, lots and free points. Building allows
			// buildings only. Lot allows lots and free points. SubArea allows free points only.
			switch (ViewModel.SelectLocationType)
			{
				case SelectLocationType.AutoNearest:
					isBuildingMode = true;
					isLotMode = true;
					isAutoNearestMode = true;
					break;

				case SelectLocationType.Building:
					isBuildingMode = true;
					break;

				case SelectLocationType.Lot:
					isLotMode = true;
					isAutoNearestMode = true;
					break;

				case SelectLocationType.SubArea:
					isAutoNearestMode = true;
					break;
			}

			// Building entries need an ID above 0, while lot entries accept ID 0. Selecting a
			// building clears any point selection. Example: in Building mode, a tapped lot entry
			// matches no branch and falls through to the final else, which clears the selection.
			if (e.Entry?.ID > 0 && e.Entry.ObjectType == CalbedexFmObjectTypeEnum.Building && isBuildingMode)
			{
				ViewModel.SelectedBuilding = BuildingCache.Instance.GetBuilding(e.Entry.ID);
				ViewModel.SelectedPosition = null;
				CustomMap.SelectedLocation = null;

				CloseCallout2D();
			}
			else if (e.Entry?.ID > -1 && e.Entry.ObjectType == CalbedexFmObjectTypeEnum.Lot && isLotMode)
			{
				ViewModel.SelectedBuilding = null;
				ViewModel.SelectedLot = LotCache.Instance.GetLot(e.Entry.ID);
				ViewModel.SelectedPosition = e.MapPosition;
				CustomMap.SelectedLocation = e.MapPosition;
			}
			else if (e.Entry != null && isAutoNearestMode)
			{
				// find a lot for the point
				var lot = LotCache.Instance.GetLotFromPoint(e.Entry.Coordinates.First());

				ViewModel.SelectedBuilding = null;
				ViewModel.SelectedLot = lot;
				ViewModel.SelectedPosition = e.MapPosition;
				CustomMap.SelectedLocation = e.MapPosition;
			}
			else if (e.MapPosition != null && isAutoNearestMode)
			{
				// find a lot for the point
				var lot = LotCache.Instance.GetLotFromPoint(e.MapPosition.Value);

				ViewModel.SelectedBuilding = null;
				ViewModel.SelectedLot = lot;
				ViewModel.SelectedPosition = e.MapPosition;
				CustomMap.SelectedLocation = e.MapPosition;
			}
			else
			{
				ViewModel.SelectedBuilding = null;
				ViewModel.SelectedLot = null;
				ViewModel.SelectedPosition = null;
				CustomMap.SelectedLocation = null;

				CloseCallout2D();
			}
		}

		public async void SelectBuildingClicked(object sender, EventArgs args)
		{
			// Remembers the building as last used before navigating. The building page is pushed
			// whether or not a building is selected.
			if (this.ViewModel.SelectedBuilding != null && UserConfig.Instance != null)
			{
				UserConfig.Instance.LastUsedBuildingMasterID = this.ViewModel.SelectedBuilding.MasterID;
				UserConfig.Instance.Save();
			}

			BuildingPage buildingPage = new BuildingPage(this.ViewModel.SelectedBuilding);
			await this.Navigation.PushAsyncFixed(buildingPage);
		}

		private async void SelectionFromListFinished(object sender, SelectedLocation e)
		{
			// The list page is popped first. Only a selected building is remembered and opened.
			await this.Navigation.PopAsyncFixed();
			if (e.SelectedBuilding != null)
			{
				if (e.SelectedBuilding != null && UserConfig.Instance != null)
				{
					UserConfig.Instance.LastUsedBuildingMasterID = e.SelectedBuilding.MasterID;
					UserConfig.Instance.Save();
				}

				var buildingPage = new BuildingPage(e.SelectedBuilding);
				await this.Navigation.PushAsyncFixed(buildingPage);
			}
		}

		private void SelectLocationClicked(object sender, EventArgs args)
		{
			// SelectedPosition.Value throws when no position is selected, so this button needs a
			// point selection.
			SelectionFinished(new SelectedLocation()
			{
				SelectedLot = this.ViewModel.SelectedLot,
				SelectedPosition = this.ViewModel.SelectedPosition.Value
			});
		}

		private async void ListModeClicked(object sender, EventArgs args)
		{
			// Always opens the list in Building mode, using the current location context.
			var page = new SelectLocationFromListPage(SelectLocationType.Building, ViewModel.LocationContext, 0);
			page.LocationSelected += SelectionFromListFinished;
			await this.Navigation.PushAsyncFixed(page);
		}

		private void SelectionFinished(SelectedLocation location)
		{
			// The building is saved as last used when present, and then listeners receive the
			// selection.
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

		private void ToggleMapClicked(object sender, EventArgs e)
		{
			// Needs an existing map. The current center and zoom are captured before the provider
			// changes.
			var currentPos = this.CustomMap.TileRender.Center;
			var currentZoom = this.CustomMap.TileRender.ZoomLevel;

			// The flag starts false, so the first toggle switches to terrain tiles and the next
			// one back to streets.
			this.IsMapTilerTileProvider = !this.IsMapTilerTileProvider;
			if (this.IsMapTilerTileProvider)
			{
				CustomMap.ChangeMap(MapTilerTileProvider.Create(MapTilerTileProvider.Type.Terrain));
			}
			else
			{
				CustomMap.ChangeMap(MapTilerTileProvider.Create(MapTilerTileProvider.Type.Streets));
			}

			this.HasBeenInitialized = false;
			InitializeMap();
			// Resetting the one-shot flag lets AddEntriesToMap reload the entries into the new
			// tile provider.
			this.EntriesHaveBeenAdded = false;
			this.HasBeenInitialized = true;
			AddEntriesToMap();
			// The captured view is restored only when a saved GPS fix is available.
			if (LocationHelper.SavedPosition?.IsAvailable ?? false)
			{
				CustomMap.AnimateTo(new MapPosition(currentPos, currentZoom), false, 1);
			}
		}

		private bool IsMapTilerTileProvider;

		private async void AnimateToCurrentLocation()
		{
			// First jumps straight to the map's current marker, but only if the saved fix is
			// valid. After that a new fix may be requested.
			CloseCallout2D();

			var locator = CrossGeolocator.Current;
			var position = LocationHelper.SavedPosition;

			if (position != null)
			{
				if (LocationHelper.IsValidLocation(position.Latitude, position.Longitude))
				{
					this.CustomMap?.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
				}
			}

			// At most one GPS request runs at a time, and none is made without a map or a locator.
			if (awaitingLocation || CustomMap == null || locator == null) return;

			awaitingLocation = true;

			try
			{
				// Waits up to 5 seconds. A timeout or error goes to the empty catch, and the
				// finally block still clears awaitingLocation.
				var currentPosition = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(5000));

				if (LocationHelper.IsValidLocation(currentPosition))
				{
					CustomMap.CurrentLocation = new Double2(currentPosition.Latitude, currentPosition.Longitude);

					// The camera moves again only when there was no saved fix or the new fix is
					// more than 0.5 away. Example: a 0.2 shift moves the marker but leaves the
					// camera alone.
					if (position == null || GeoPosition.Distance(currentPosition.Latitude, currentPosition.Longitude, position.Latitude, position.Longitude) > 0.5)
					{
						this.CustomMap?.AnimateTo(new MapPosition(CustomMap.CurrentLocation, 17));
					}
				}
			}
			catch (Exception) { }
			finally
			{
				awaitingLocation = false;
			}
		}

		private void CloseModal()
		{
			// Pops the modal page and signals cancellation with null arguments.
			Navigation.PopModalAsyncFixed();
			SelectionCancelledHandler?.Invoke(this, null);
		}

		#endregion

		#region Misc

		/// <summary>
		///     Controls if the map has been initialized
		/// </summary>
		private bool HasBeenInitialized;

		private FM.Service.CalbedexFmObjectTypeEnum objectTypeToDisplay;

		/// <summary>
		///     The object type to display
		/// </summary>
		public FM.Service.CalbedexFmObjectTypeEnum ObjectTypeToDisplay
		{
			get => objectTypeToDisplay;
			set
			{
				// Assigning the same value returns early, so bindings are notified only on a real
				// change.
				if (objectTypeToDisplay == value)
				{
					return;
				}

				objectTypeToDisplay = value;
				OnPropertyChanged();
			}
		}

		public event EventHandler SelectionCancelledHandler;
		/// <summary>
		/// This is a public delegate field, not an event, so other code can replace or invoke it
		/// directly.
		/// </summary>
		public EventHandler<SelectedLocation> SelectionFinishedHandler;

		protected override bool OnBackButtonPressed()
		{
			// Signals cancellation before the default back navigation runs.
			SelectionCancelledHandler?.Invoke(this, null);
			return base.OnBackButtonPressed();
		}

		#endregion

		void CustomMap_Tapped(object sender, MR.Gestures.TapEventArgs e)
		{
			// Taps are ignored while the map shows clusters, and when the event is null or
			// cancelled.
			if (CustomMap.IsClustered || e == null || e.Cancelled)
			{
				return;
			}

			// Tap coordinates are scaled by the render pixel scale, so the hit test works in the
			// map canvas's pixel space.
			var HitPoint = new Double2(e.Center.X, e.Center.Y) * this.CustomMap.TileRenderPixelScale();

			// Acts as a toggle: when a callout is open or a building is selected, a tap only
			// clears both.
			if (Callout2D != null || this.ViewModel.SelectedBuilding != null)
			{
				this.ViewModel.SelectedBuilding = null;

				CloseCallout2D();
				return;
			}

			CloseCallout2D();
			CreateCallout2D();

			// Nearby registrations are found from the hit point, the map-to-canvas projection and
			// the current zoom.
			var filteredItems = this.ViewModel.GetNearestRegistrations(HitPoint, this.CustomMap.MapToCanvasSpace, CustomMap.ZoomLevel);

			//show only items which are not filtered 
			{
				var itemsToShow = filteredItems;
				{
					List<FilterItem> filterItems = UserCache.Instance.FilterItemCache.FilterItems;
					if (filterItems != null && filterItems.Any())
					{
						// Uses the same filtering rule as FilterItemCache_CacheChanged: when
						// filter items exist, only registrations matching an included item stay.
						var selectedItems = filterItems.Where(item => Filter.IncludeItem(item)).ToList();

						itemsToShow = new List<DrawingCalloutItem>();
						foreach (DrawingCalloutItem item in filteredItems)
						{
							if (selectedItems.Any(x => x.CompareMasterID(item)))
							{
								itemsToShow.Add(item);
							}
						}
					}
				}
				this.Callout2D.Items = itemsToShow;
				// The GPS marker is shown only when the callout has no items.
				CustomMap.ShowGPSPosition = itemsToShow.Count > 0 ? false : true;
			}
			this.Callout2D.ShowPrimaryButton = !UserCache.Instance.Settings.NoCreationAccess;
			// The callout is sized from the map's width, its height minus 60, and the tap
			// position.
			Callout2D.ComputeSize((int)CustomMap.Width, (int)CustomMap.Height - 60, (int)e.Center.X, (int)e.Center.Y, Callout2D.HasControls);

			CustomMap?.RequestRefresh();
		}

		/// <summary>
		///     Creates a Callout2D.
		/// </summary>
		private void CreateCallout2D()
		{
			// Users without creation access get no primary button. The primary command leads to
			// Callout2D_PrimaryClicked.
			Callout2D = new DrawingCallout
			{
				UsePhantomLabel = false,
				ShowPrimaryButton = !UserCache.Instance.Settings.NoCreationAccess,
				PrimaryButtonIcon = UserCache.Instance.Settings.NoCreationAccess ? "" : "ComposeFAB.png", // Is set to empty as the control positions the button differently when there is no button ...
				PrimaryButtonText = UserCache.Instance.Settings.NoCreationAccess ? "" : L.T("Create"),
				ShowInfoButton = false,
				PrimaryButtonCommand = new Command(Callout2D_PrimaryClicked)
			};
			Callout2D.ItemSelected += Callout2D_ItemSelected;

			// With no navigation bar, the frame is moved down 20 units.
			if (!NavigationPage.GetHasNavigationBar(this))
			{
				Callout2D.FrameMargin.Top += 20;
			}

			// Added to PageGrid at cell (0,0). CloseCallout2D removes it again.
			PageGrid.Children.Add(Callout2D, 0, 0);

			//Show GPS position.
			CustomMap.ShowGPSPosition = true;
		}

		/// <summary>
		/// Null whenever no callout is open. The tap handler uses a non-null value to mean the
		/// callout is open.
		/// </summary>
		DrawingCallout Callout2D;

		/// <summary>
		/// Set by Callout2D_PrimaryClicked just before the create methods read it.
		/// </summary>
		private Double2 gpsPos;

		private async void Callout2D_PrimaryClicked()
		{
			// The callout is closed before the action sheet appears. The selected position is read
			// before the sheet is awaited.
			CloseCallout2D();

			var position = this.ViewModel.SelectedPosition;

			var types = new List<string>();

			if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
			{
				types.Add(L.T("Work order"));
			}

			// Tickets here require both helpdesk access and helpdesk edit rights.
			if (UserCache.Instance.Settings.HasHelpdeskAccess && UserCache.Instance.Settings.AllowEditHelpDesk)
			{
				types.Add(L.T("Ticket"));
			}

			if (UserCache.Instance.Settings.AllowEditBuildingParts)
			{
				types.Add(L.T("Asset"));
			}

			var objectType = await this.DisplayActionSheet(L.T("Select object type"), L.T("Cancel"), null, types.ToArray());

			// With no selected position, (0,0) is used. The work order and asset flows then skip
			// setting coordinates, but the lot lookup still receives (0,0).
			this.gpsPos = (Double2)(position != null ? position : new Double2(0, 0));

			if (objectType == L.T("Work order"))
			{
				this.AddWorkOrderOnGPS();
			}
			else if (objectType == L.T("Asset"))
			{
				this.AddAssetOnGPS();
			}
			else if (objectType == L.T("Ticket"))
			{
				this.AddTicketOnGPS();
			}
		}

		private void AddTicketOnGPS()
		{
			// Creates a ticket at the stored point, using the lot under that point.
			var lot = LotCache.Instance.GetLotFromPoint(gpsPos);

			EditTicketPage page = new EditTicketPage(this.gpsPos, lot);
			// Two-stage, one-shot subscription: when the page finishes, TicketCreated switches to
			// waiting for the outbox send.
			page.OnSendCompleted += this.TicketCreated;

			this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

			// close the popup to force the page navigation to work
			this.Navigation.PopPopupAsyncFixed();
		}

		private void TicketCreated(object sender, EditTicketViewModel eventArgs)
		{
			(sender as EditTicketPage).OnSendCompleted -= this.TicketCreated;
			// Registrations are refreshed only after the outbox reports the ticket as sent, not
			// when the form closes.
			Outbox<TicketAction>.Instance.Sent += this.TicketSent;
		}

		private void TicketSent(object sender, TicketAction e)
		{
			// Detaches itself, so each created ticket causes one refresh.
			Outbox<TicketAction>.Instance.Sent -= this.TicketSent;
			this.UpdateRegistrations();
		}

		private void AddWorkOrderOnGPS()
		{
			var item = RpcUtilities.GetEmptyWorkOrder();

			// Coordinates are set only when both values are nonzero. A point with latitude or
			// longitude of exactly 0 leaves the order's defaults.
			if (gpsPos.X != 0 && gpsPos.Y != 0)
			{
				item.Latitude = gpsPos.X;
				item.Longitude = gpsPos.Y;
			}

			var lot = LotCache.Instance.GetLotFromPoint(gpsPos);

			var page = new EditWorkOrderPage(new EditWorkOrderViewModel(item, WorkOrderMobileAction.New, lot));
			// Same two-stage flow as tickets: the page's completion arms WorkOrderSent on the
			// outbox.
			page.OnCompleted += WorkOrderCreated;

			this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

			// close the popup to force the page navigation to work
			this.Navigation.PopPopupAsyncFixed();
		}

		private void WorkOrderCreated(object sender, EventArgs eventArgs)
		{
			(sender as EditWorkOrderPage).OnCompleted -= WorkOrderCreated;
			// Waits for the outbox send before refreshing.
			Outbox<WorkOrderAction>.Instance.Sent += WorkOrderSent;
		}

		private void WorkOrderSent(object sender, WorkOrderAction e)
		{
			// Detaches itself, so each created work order causes one refresh.
			Outbox<WorkOrderAction>.Instance.Sent -= WorkOrderSent;
			this.UpdateRegistrations();
		}

		private void AddAssetOnGPS()
		{
			var item = RpcUtilities.GetNewAsset();

			// Uses the same nonzero rule as AddWorkOrderOnGPS. The asset page also receives the
			// lot under the point.
			if (gpsPos.X != 0 && gpsPos.Y != 0)
			{
				item.Latitude = gpsPos.X;
				item.Longitude = gpsPos.Y;
			}

			var lot = LotCache.Instance.GetLotFromPoint(gpsPos);

			var page = new AddAssetPage(item, true, null, lot);
			page.AddAssetSent += AssetCreated;

			this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));

			// close the popup to force the page navigation to work
			this.Navigation.PopPopupAsyncFixed();
		}

		private void AssetCreated(object sender, EventArgs eventArgs)
		{
			(sender as AddAssetPage).AddAssetSent -= AssetCreated;
			// Waits for the outbox send before refreshing.
			Outbox<AssetAction>.Instance.Sent += this.AssetSent;
		}

		private void AssetSent(object sender, AssetAction e)
		{
			// Detaches itself, so each created asset causes one refresh.
			Outbox<AssetAction>.Instance.Sent -= this.AssetSent;
			this.UpdateRegistrations();
		}

		/// <summary>
		///     Occurs when a DrawingCalloutItem has been selected
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Callout2D_ItemSelected(object sender, DrawingCalloutItem e)
		{
			//Building Maintenance
			if (e.TypeID == (int)CalbedexFmObjectTypeEnum.Ticket)
			{
				// Tickets and work orders both open PMReportPage with a compact item carrying the
				// ID, type and text. Navigation is posted to the main thread.
				var item = new WorkOrderCompactItem()
				{
					MasterID = e.ID,
					ObjectType = (CalbedexFmObjectTypeEnum)e.TypeID,
					Title = e.Text
				};

				var reportPage = new PMReportPage(new PMReportViewModel(item));
				Device.BeginInvokeOnMainThread(() => this.Navigation.PushAsyncFixed(reportPage));
			}

			if (e.TypeID == (int)CalbedexFmObjectTypeEnum.WorkOrder)
			{
				var item = new WorkOrderCompactItem()
				{
					MasterID = e.ID,
					ObjectType = (CalbedexFmObjectTypeEnum)e.TypeID,
					Title = e.Text
				};

				var reportPage = new PMReportPage(new PMReportViewModel(item));
				Device.BeginInvokeOnMainThread(() => this.Navigation.PushAsyncFixed(reportPage));
			}
			//Part
			if (e.TypeID == (int)CalbedexFmObjectTypeEnum.AssetPart)
			{
				// Asset parts open their report page. Any other type only closes the callout.
				var assetPage = new AssetReportPage(e.ID, e.Text);
				Device.BeginInvokeOnMainThread(() => this.Navigation.PushAsyncFixed(assetPage));
			}

			// The callout is closed right away, while the posted navigation runs afterwards.
			CloseCallout2D();
		}

		/// <summary>
		///     Clears the Callout 2D
		/// </summary>
		private void CloseCallout2D()
		{
			// With no callout open, this only hides the GPS marker. Otherwise the handler is
			// detached, the callout is removed from the grid and closed, and the field is set to
			// null.
			if (CustomMap != null)
			{
				CustomMap.ShowGPSPosition = false;
			}

			if (Callout2D != null)
			{
				Callout2D.ItemSelected -= Callout2D_ItemSelected;
				PageGrid.Children.Remove(Callout2D);
			}

			Callout2D?.Close();
			Callout2D = null;
		}

        /// <summary>
        /// Starts empty, so filtering before the first fetch completes reports 0 results.
        /// </summary>
        List<SignPosition> signPositions = new List<SignPosition>();



		#region Filter

		private string FilterToString()
		{
			// Starts from the object type's label and appends a space plus a fragment for each
			// active criterion. Example: two disciplines and search text "pump" give "<type> A, B
			// containing 'pump'" in the current language.
			string filterText = FM.Common.Helpers.ObjectTypeHelper.GetStringForType(this.ViewModel.ObjectTypeToDisplay);

			if (this.Filter.Disciplines.Any())
			{
				var disciplines = UserCache.Instance.AssetHierarchyCache.Disciplines.Where(d => this.Filter.Disciplines.Contains(d.MasterID)).ToList();
				filterText += " " + String.Join(", ", disciplines.Select(mobile => mobile.Name).ToList());
			}
			if (!string.IsNullOrEmpty(Filter.SearchText))
			{
				filterText += " " + L.T("containing") + " '" + Filter.SearchText + "'";
			}
			if (this.Filter.WorkOrderPriority.Any())
			{
				filterText += " " + L.T("Priority") + " " + String.Join(", ", Filter.WorkOrderPriority.Select(WorkOrderUtilities.PriorityToString));
			}
			if (this.Filter.Sections.Any())
			{
				filterText += " " + String.Join(", ", Filter.Sections.Select(x => x.Name));
			}
			if (this.Filter.WorkOrderStatus.Any())
			{
				filterText += " " + L.T("Status") + " " + String.Join(", ", Filter.WorkOrderStatus.Select(WorkOrderUtilities.StatusToString));
			}
			// The outer check excludes All, so the All label is never appended here. An unlisted
			// due value appends only a space.
			if (this.Filter.WorkOrderDueFilter != WorkOrderDueFilterEnum.All)
			{
				switch (this.Filter.WorkOrderDueFilter)
				{
					case WorkOrderDueFilterEnum.All:
						filterText += " " + L.T("All");
						break;
					case WorkOrderDueFilterEnum.Overdue:
						filterText += " " + L.T("Overdue");
						break;
					case WorkOrderDueFilterEnum.Today:
						filterText += " " + L.T("Today");
						break;
					case WorkOrderDueFilterEnum.Tomorrow:
						filterText += " " + L.T("Tomorrow");
						break;
					case WorkOrderDueFilterEnum.ThisWeek:
						filterText += " " + L.T("This week");
						break;
					case WorkOrderDueFilterEnum.ThisMonth:
						filterText += " " + L.T("This month");
						break;
					default:
						filterText += " ";
						break;
				}
			}

			return filterText;
		}

		#endregion
	}
}
