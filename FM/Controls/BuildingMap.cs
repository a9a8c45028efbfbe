/*
 * A map control that draws building outlines and location markers over map tiles, and shows
 * numbered cluster signs instead of outlines when zoomed out. Initialize or RefreshBuildings fills
 * the building list, builds one polygon per building and precomputes cluster levels from zoom 15
 * downward. Redraw hides every overlay and shows only the set that fits the current whole zoom
 * level; it runs on zoom-level changes and on property changes. Taps open a cluster, select the
 * smallest building under the finger, or report a free point or lot through the PositionSelected
 * and LocationSelected events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BimServer.Rendering.BitmapFont;
using Common.Controls;
using Common.DependencyServices;
using Common.Overlay;
using RalsaRo;
using RalsaRo.Geometry2D;
using FM.Common;
using FM.Common.Caching;
using FM.Common.Controls;
using FM.Service;
using TileEngine.TileProvider;
using Xamarin.Forms;

namespace FM.Controls
{
    /// <summary>
    /// Redraw does nothing until Initialize has run, so property changes made earlier only store
    /// values until then.
    /// </summary>
    public class BuildingMap : TileMapView
    {
        /// <summary>
        /// Colour given to every cluster count sign when the sign is created, so it must be set
        /// before clusters are computed.
        /// </summary>
        public uint ClusterColor;
        public EventHandler TileProviderUpdated;

        /// <summary>
        /// Only entries with at least one coordinate are kept here, because the MapEntry
        /// constructor and the hit tests need a non-empty vertex list.
        /// </summary>
        public List<MapEntry> Buildings = new List<MapEntry>();
        TextSignOverlayElement signs;
        /// <summary>
        /// Initialize, RefreshBuildings and the selection code call these colour delegates without
        /// a null check, so they must be assigned before buildings are drawn or selected.
        /// </summary>
        public Func<MapEntry, uint> GetEntryColor;
        public Func<MapEntry, uint> GetSelectedEntryColor;
        /// <summary>
        /// SelectBuilding calls this without a null check to decide whether to animate to the
        /// entry's bounds; it must be set before any building is selected.
        /// </summary>
        public Func<MapEntry, bool> ShouldZoomToBoundsForEntry;

        /// <summary>
        /// Last whole zoom level that triggered a redraw; -1 guarantees the first map change after
        /// initialization is not skipped.
        /// </summary>
        int previousZoomLevel = -1;

        /// <summary>
        /// Whole zoom levels below this show cluster signs; at this level and above, building
        /// polygons are shown. Clusters are precomputed for levels 15 and lower.
        /// </summary>
        const int CLUSTERING_ZOOM_LEVEL = 16;
        /// <summary>
        /// Reference level for GetScalingFactor: at this zoom the factor is 2^0/1000 = 0.001.
        /// </summary>
        public const double CLOSE_ZOOM_LEVEL = 17;
        const double COLLAPSING_DISTANCE_CONSTANT = 60;
        const string CURRENT_LOCATION_BITMAP = "Common.Resources.LocationTexture.png";
        const string SELECTED_LOCATION_BITMAP = "Common.Resources.SpotTexture.png";

        /// <summary>
        /// Polygons in creation order; Redraw makes all of them visible when not clustered.
        /// </summary>
        List<PolygonOverlayElement> buildingPolygons = new List<PolygonOverlayElement>();
        /// <summary>
        /// Clusters per zoom level. Each level is built from the level above it, so a key exists
        /// only for levels ComputeClusters reached.
        /// </summary>
        Dictionary<int, List<MapCluster>> ClusterDict = new Dictionary<int, List<MapCluster>>();
        /// <summary>
        /// Keyed by object type plus ID, so equal IDs of different types get separate polygons,
        /// while a repeated type/ID pair is drawn only once.
        /// </summary>
        Dictionary<Tuple<CalbedexFmObjectTypeEnum, int>, PolygonOverlayElement> BuildingToPolygon = new Dictionary<Tuple<CalbedexFmObjectTypeEnum, int>, PolygonOverlayElement>();
        Dictionary<PolygonOverlayElement, MapEntry> PolygonToEntry = new Dictionary<PolygonOverlayElement, MapEntry>();
        /// <summary>
        /// One sign overlay per precomputed zoom level; SignToClusterDict maps each sign back to
        /// its cluster for tap handling.
        /// </summary>
        Dictionary<int, TextSignOverlayElement> ClusterSignOverlayDict = new Dictionary<int, TextSignOverlayElement>();
        Dictionary<TextSignOverlayElement.Sign, MapCluster> SignToClusterDict = new Dictionary<TextSignOverlayElement.Sign, MapCluster>();
        bool Initialized = false;
        List<int> AllowedMapEntryIds = new List<int>();

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool IsClustered
        {
            get => _isClustered;
            set
            {
                if (_isClustered == value)
                    return;
                _isClustered = value;
                OnPropertyChanged(nameof(IsClustered));
            }
        }

        bool locationAllowed;
        public bool LocationAllowed
        {
            get => locationAllowed;
            set
            {
                if (locationAllowed == value)
                    return;
                locationAllowed = value;
                OnPropertyChanged(nameof(LocationAllowed));
                Redraw();
            }
        }

        Double2 _currentLocation;
        public Double2 CurrentLocation
        {
            get => _currentLocation;
            set
            {
                if (EqualityComparer<Double2>.Default.Equals(_currentLocation, value))
                    return;
                // Locations where either coordinate is within 0.1 of zero are dropped silently and
                // the previous value is kept.
                if (!IsValidLocation(value))
                    return;
                _currentLocation = value;
                OnPropertyChanged(nameof(CurrentLocation));
                // Tells Redraw to rebuild the marker bitmap once instead of on every redraw.
                LocationChanged = true;
                Redraw();
            }
        }

        bool _showGPSPosition;
        public bool ShowGPSPosition
        {
            get => _showGPSPosition;
            set
            {
                if (_showGPSPosition == value)
                    return;
                _showGPSPosition = value;
                OnPropertyChanged(nameof(ShowGPSPosition));
                Redraw();
            }
        }

        Double2? _selectedLocation;
        public Double2? SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                if (Nullable.Equals(_selectedLocation, value))
                    return;
                if (value != null && !IsValidLocation(value.Value))
                    return;
                _selectedLocation = value;
                OnPropertyChanged(nameof(SelectedLocation));
                SelectedLocationChanged = true;
                Redraw();
            }
        }
        /// <summary>
        /// Both coordinates must be more than 0.1 away from zero; for example (0, 0) and (0.05, 20)
        /// are rejected, while (48.1, 11.5) passes.
        /// </summary>
        public bool IsValidLocation(Double2 location)
        {
            return Math.Abs(location.X) > 0.1f && Math.Abs(location.Y) > 0.1f;
        }

        public event EventHandler<MapEntry> PositionSelected;
        public event EventHandler<BuildingMapSelection> LocationSelected;

        MapEntry SelectedEntry = null;
        PolygonOverlayElement SelectedBuildingPolygon = null;
        public BitmapOverlayElement CurrentLocationOverlay;
        public BitmapOverlayElement SelectedLocationOverlay;
        /// <summary>
        /// View to return to when a building is deselected; cleared by any gesture other than a
        /// tap, so after panning or zooming a deselection does not jump back.
        /// </summary>
        MapPosition MapPositionPriorToSelect = null;
        public Texture CurrentLocationBitmapTexture;
        public Texture SelectedLocationBitmapTexture;

        double _distanceToNearestBuilding;
        public double DistanceToNearestBuilding
        {
            get => _distanceToNearestBuilding;
            set
            {
                if (_distanceToNearestBuilding == value)
                    return;
                _distanceToNearestBuilding = value;
                OnPropertyChanged(nameof(DistanceToNearestBuilding));
            }
        }

        /// <summary>
        /// Floor of the fractional zoom, so zoom 15.9 counts as level 15 and is still clustered.
        /// </summary>
        int NearestZoomLevel => (int)Math.Floor(ZoomLevel);

        /// <summary>
        /// Uses satellite tiles and loads both marker textures once; the overlays are registered in
        /// the constructor so ResetAllOverlays and Redraw can toggle them.
        /// </summary>
        public BuildingMap() : base()
        {
            TileProvider = MapTilerTileProvider.Create(MapTilerTileProvider.Type.Satellite);
            tileRender.MapChanged += MapChangedCalled;

            CurrentLocationOverlay = new BitmapOverlayElement(TileProvider, renderer);
            AddOverlayElement(CurrentLocationOverlay);

            SelectedLocationOverlay = new BitmapOverlayElement(TileProvider, renderer);
            AddOverlayElement(SelectedLocationOverlay);

            CurrentLocationBitmapTexture = renderer.CreateTexture(BitmapFontLoader.GetEmbeddedResource(CURRENT_LOCATION_BITMAP), CURRENT_LOCATION_BITMAP);
            SelectedLocationBitmapTexture = renderer.CreateTexture(BitmapFontLoader.GetEmbeddedResource(SELECTED_LOCATION_BITMAP), SELECTED_LOCATION_BITMAP);
        }

        public bool RestrictSelectionToBuildings = false;
        bool _isReadOnly;
        bool _isClustered;

        public TileEngine.Core.TileRender TileRender
        {
            get => tileRender;
            set
            {
                if (object.Equals(TileRender, value))
                {
                    return;
                }

                tileRender = value;
                OnPropertyChanged(nameof(TileRender));
            }
        }

        /// <summary>
        /// Switches the tile source, creates new marker overlays for it and sets LocationChanged so
        /// the current-location bitmap is added again to the new overlay on the next redraw.
        /// </summary>
        public void ChangeMap(TileProviderBase tileProvider)
        {
            TileProvider = tileProvider;
            CurrentLocationOverlay = new BitmapOverlayElement(TileProvider, renderer);
            SelectedLocationOverlay = new BitmapOverlayElement(TileProvider, renderer);
            InitTileRender();
            // Removing the handler before adding it keeps a single subscription, even if
            // InitTileRender keeps the same render object.
            tileRender.MapChanged -= MapChangedCalled;
            tileRender.MapChanged += MapChangedCalled;
            LocationChanged = true;
            UpdateVisibleBuildings(null);
            AddOverlayElement(CurrentLocationOverlay);
            AddOverlayElement(SelectedLocationOverlay);
        }

        /// <summary>
        /// Redraws only when the whole zoom level changes, because the choice between clusters and
        /// polygons depends on nothing finer. Panning within a level causes no redraw here.
        /// </summary>
        public void MapChangedCalled(object sender, EventArgs eventArgs)
        {
            if (!Initialized)
                return;
            if (NearestZoomLevel == previousZoomLevel)
                return;
            Redraw();
            previousZoomLevel = (int)Math.Floor(ZoomLevel);
        }

        /// <summary>
        /// Must be called once before anything is drawn: it builds polygons and clusters, then sets
        /// Initialized so Redraw starts working, and hooks up tap handling.
        /// </summary>
        public void Initialize(IEnumerable<MapEntry> buildings, int? selectedBuildingId, Double2 userGeoPos)
        {
            TileProviderUpdated?.Invoke(this, null);
            // Entries with null or empty coordinates are filtered out, and a null sequence becomes
            // an empty list.
            Buildings = buildings?.Where(x => x.Coordinates != null && x.Coordinates.Count > 0).ToList() ?? new List<MapEntry>();
            DrawBuildings();
            ComputeClusters();
            if (IsValidLocation(userGeoPos))
                CurrentLocation = userGeoPos;
            // Set before the final Redraw, because Redraw returns immediately while this is false.
            Initialized = true;
            Tapped += MapClicked;
            OtherThanTappedDetected += OnOtherThanTappedDetected;

            Redraw();
        }

        private void OnOtherThanTappedDetected(object sender, EventArgs eventArgs)
        {
            MapPositionPriorToSelect = null;
        }

        /// <summary>
        /// Stores the ID list, which may be null, and triggers a redraw.
        /// </summary>
        public void UpdateVisibleBuildings(List<int> ids)
        {
            AllowedMapEntryIds = ids;
            UpdateClusters();
        }

        void UpdateClusters()
        {
            Redraw();
        }

        /// <summary>
        /// Scans from level 15 downward and returns one above the highest level whose cluster list
        /// holds exactly one cluster, or 0 when no such level exists. For example, if level 12 is
        /// the highest single-cluster level, the result is 13.
        /// </summary>
        double GetStartZoomLevel()
        {
            for (int i = CLUSTERING_ZOOM_LEVEL - 1; i > 0; i--)
            {
                if (ClusterDict.ContainsKey(i))
                {
                    if (ClusterDict[i].Count == 1)
                    {
                        return i + 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Order matters: every overlay is hidden first, then only the layer for the current mode
        /// and the allowed markers are made visible again, and a render refresh is requested at the
        /// end.
        /// </summary>
        public void Redraw()
        {
            if (!Initialized)
                return;

            // Zoom 15.7 gives level 15, which is clustered; zoom 16.0 gives level 16, which shows
            // polygons and text signs.
            IsClustered = NearestZoomLevel < CLUSTERING_ZOOM_LEVEL;
            // This also hides both marker overlays, so they stay hidden unless the checks below
            // show them again.
            ResetAllOverlays();

            if (IsClustered)
            {
                // Levels coarser than the lowest precomputed one fall back to the nearest computed
                // level above them.
                var clusterSigns = GetClusterSignsForZoomLevel(NearestZoomLevel);
                if (clusterSigns != null)
                    clusterSigns.Visible = true;
            }
            else
            {
                lock (Buildings)
                {
                    foreach (var polygon in buildingPolygons)
                    {
                        polygon.Visible = true;
                    }
                }

                if (signs != null)
                    signs.Visible = true;
            }

            if (LocationAllowed)
            {
                CurrentLocationOverlay.Visible = true;
                // The bitmap is rebuilt only after CurrentLocation or the tile source changed;
                // otherwise the existing marker is just shown again.
                if (LocationChanged)
                {
                    CurrentLocationOverlay.ClearBitmaps();
                    CurrentLocationOverlay.AddBitmap(CurrentLocation, CurrentLocationBitmapTexture, new Double2(28, 28), 0);
                    LocationChanged = false;
                }
            }

            // The selected point is shown only when both a point is set and ShowGPSPosition is on.
            if (SelectedLocation != null && ShowGPSPosition)
            {
                SelectedLocationOverlay.Visible = true;
                if (SelectedLocationChanged)
                {
                    SelectedLocationOverlay.ClearBitmaps();
                    SelectedLocationOverlay.AddBitmap(SelectedLocation.Value, SelectedLocationBitmapTexture, new Double2(20, 20), 0);
                    SelectedLocationChanged = false;
                }
            }
            else
            {
                SelectedLocationOverlay.Visible = false;
            }

            RequestRefresh();
        }

        /// <summary>
        /// Walks upward from the given level to the first level that has signs. This ends at the
        /// clustering level, returning null, so the input must not be above 16. Example: with signs
        /// for levels 9 to 15, level 3 returns the level-9 signs.
        /// </summary>
        TextSignOverlayElement GetClusterSignsForZoomLevel(int zoomLevel)
        {
            while (true)
            {
                if (zoomLevel == CLUSTERING_ZOOM_LEVEL)
                    return null;
                if (ClusterSignOverlayDict.ContainsKey(zoomLevel))
                {
                    return ClusterSignOverlayDict[zoomLevel];
                }

                zoomLevel++;
            }
        }

        /// <summary>
        /// Locks the overlay list so rendering does not enumerate it while visibility flags are
        /// changed.
        /// </summary>
        void ResetAllOverlays()
        {
            lock (tileRender.OverlayElements)
            {
                foreach (var e in tileRender.OverlayElements)
                {
                    e.Visible = false;
                }
            }
        }

        /// <summary>
        /// Removes and rebuilds all building polygons for the new list. Selection colour is chosen
        /// by comparing IDs with the currently selected entry, so a selected building keeps its
        /// highlight after a refresh.
        /// </summary>
        public void RefreshBuildings(List<MapEntry> buildings, int? selectedBuildingId, Double2? userGeoPos)
        {
            foreach (var oldPolygon in buildingPolygons)
                tileRender.RemoveOverlayElement(oldPolygon);
            buildingPolygons.Clear();
            BuildingToPolygon.Clear();
            PolygonToEntry.Clear();
            Buildings = buildings?.Where(x => x.Coordinates != null && x.Coordinates.Count > 0).ToList() ?? new List<MapEntry>();
            if (Buildings.Any())
            {
                lock (Buildings)
                {
                    foreach (var entry in Buildings)
                    {
                        var t = Tuple.Create(entry.ObjectType, entry.ID);
                        if (!BuildingToPolygon.ContainsKey(t))
                        {
                            // Only the ID is compared, not the object type, so entries of
                            // different types with the selected ID are all highlighted.
                            var isselected = SelectedEntry != null && SelectedEntry.ID == entry.ID;
                            var polygon = new PolygonOverlayElement(tileRender.TileProvider, entry.Coordinates, true)
                            {
                                ScaleWithZoom = true,
                                Color = isselected ? GetSelectedEntryColor(entry) : GetEntryColor(entry),
                            };
                            tileRender.AddOverlayElement(polygon);
                            buildingPolygons.Add(polygon);
                            BuildingToPolygon[Tuple.Create(entry.ObjectType, entry.ID)] = polygon;
                            PolygonToEntry[polygon] = entry;
                        }
                    }
                }
            }

            if (userGeoPos.HasValue && IsValidLocation(userGeoPos.Value))
                CurrentLocation = userGeoPos.Value;

            // All polygons already exist at this point, so DrawBuildings skips every entry;
            // clusters and signs are then recomputed for the new list.
            DrawBuildings();
            ComputeClusters();
            Redraw();
        }

        /// <summary>
        /// Adds a polygon for each building without one yet, coloured by GetSelectedEntryColor or
        /// GetEntryColor, and registers it in both lookup dictionaries used by selection.
        /// </summary>
        void DrawBuildings()
        {
            if (Buildings.Any())
            {
                lock (Buildings)
                {
                    foreach (var entry in Buildings)
                    {
                        if (BuildingToPolygon.ContainsKey(Tuple.Create(entry.ObjectType, entry.ID)))
                            continue;
                        var isselected = SelectedEntry != null && SelectedEntry.ID == entry.ID;
                        var polygon = new PolygonOverlayElement(tileRender.TileProvider, entry.Coordinates, true)
                        {
                            ScaleWithZoom = true,
                            Color = isselected ? GetSelectedEntryColor(entry) : GetEntryColor(entry),
                        };
                        tileRender.AddOverlayElement(polygon);
                        buildingPolygons.Add(polygon);
                        BuildingToPolygon[Tuple.Create(entry.ObjectType, entry.ID)] = polygon;
                        PolygonToEntry[polygon] = entry;
                    }
                }
            }
        }

        /// <summary>
        /// Builds level 15 from the buildings, then each coarser level from the one above, until a
        /// level has at most one cluster. An empty building list stops after level 14 with zero
        /// clusters.
        /// </summary>
        void ComputeClusters()
        {
            int zoomLevel = CLUSTERING_ZOOM_LEVEL - 1;
            List<MapCluster> newClusters;
            newClusters = new List<MapCluster>();
            foreach (var entry in Buildings)
            {
                // Greedy grouping: each building joins the nearest existing cluster whose center
                // lies within the level threshold, otherwise it starts a new cluster. Results
                // depend on the order of Buildings.
                var cl = GetClosestCluster(newClusters, entry.Bounds.Center, zoomLevel);
                if (cl != null) //ok, we can join one of the old clusters
                {
                    cl.AddMapEntry(entry);
                }
                else //we need a new cluster
                {
                    newClusters.Add(new MapCluster(entry, CLUSTERING_ZOOM_LEVEL));
                }
            }
            ClusterDict[zoomLevel] = newClusters;
            AddClusterPolygons(zoomLevel);

            zoomLevel--;
            // Starts at int.MaxValue so the loop body runs at least once.
            int count = int.MaxValue;
            while (count > 1)
            {
                MakeClustersForZoomLevel(zoomLevel);
                count = ClusterDict[zoomLevel].Count;
                zoomLevel--;
            }
        }

        /// <summary>
        /// Requires ClusterDict to already hold zoomLevel + 1, so levels must be built from finest
        /// to coarsest.
        /// </summary>
        void MakeClustersForZoomLevel(int zoomLevel)
        {
            List<MapCluster> newClusters;
            newClusters = new List<MapCluster>();

            // Whole clusters of the finer level are merged as units, so buildings grouped at a
            // finer level stay together at every coarser level.
            foreach (var oldCluster in ClusterDict[zoomLevel + 1])
            {
                var cl = GetClosestCluster(newClusters, oldCluster.Bounds.Center, zoomLevel);
                if (cl != null) //ok, we can join one of the old clusters
                {
                    cl.AddChildCluster(oldCluster);
                }
                else //we need a new cluster
                {
                    newClusters.Add(new MapCluster(oldCluster, CLUSTERING_ZOOM_LEVEL));
                }
            }
            ClusterDict[zoomLevel] = newClusters;
            AddClusterPolygons(zoomLevel);
        }

        /// <summary>
        /// Creates a new sign overlay for the level, with one white-text sign per cluster showing
        /// its building count at the cluster center, and records each sign's cluster for taps.
        /// </summary>
        void AddClusterPolygons(int zoomLevel)
        {
            var signOverlay = new TextSignOverlayElement(TileProvider, font);
            signOverlay.DrawingMode = TextDrawingMode.PerSign;
            signOverlay.TextColor = 0xffffffff;
            ClusterSignOverlayDict[zoomLevel] = signOverlay;
            tileRender.AddOverlayElement(signOverlay);

            foreach (var e in ClusterDict[zoomLevel])
            {
                var sign = signOverlay.AddSign(e.BuildingCount.ToString(), e.Bounds.Center, ClusterColor);
                SignToClusterDict[sign] = e;
            }
        }

        /// <summary>
        /// Doubles for each level zoomed out: zoom 15 gives 2^2/1000 = 0.004, and zoom 14 gives
        /// 0.008.
        /// </summary>
        double GetScalingFactor(double zoomLevel)
        {
            return Math.Pow(2, CLOSE_ZOOM_LEVEL - zoomLevel) / 1000;
        }

        /// <summary>
        /// The join threshold is 60 times the scaling factor, so 0.24 at level 15 and 0.48 at level
        /// 14, compared against GetDistance. The nearest cluster under the threshold wins, and null
        /// means none is close enough.
        /// </summary>
        MapCluster GetClosestCluster(List<MapCluster> newClusters, Double2 point, double zoomLevel)
        {
            MapCluster res = null;
            double distance = double.MaxValue;
            double constant = COLLAPSING_DISTANCE_CONSTANT * GetScalingFactor(zoomLevel);
            foreach (var e in newClusters)
            {
                var d = GetDistance(e.Bounds.Center, point);
                // Both tests are strict, so a distance exactly at the threshold does not join, and
                // on equal distances the earlier cluster is kept.
                if (d < constant && d < distance)
                {
                    res = e;
                    distance = d;
                }
            }
            return res;
        }

        /// <summary>
        /// Ignored when read-only. A hit on a cluster sign zooms to that cluster's contents and
        /// ends handling; otherwise the tap selects a building, a free point or lot, or clears the
        /// selection when selection is restricted to buildings.
        /// </summary>
        public void MapClicked(object sender, MR.Gestures.TapEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }

            var point = PixelToMapSpace(e.Center);

            if (IsClustered)
            {
                var clusterSigns = GetClusterSignsForZoomLevel(NearestZoomLevel);
                if (clusterSigns != null)
                {
                    // The pixel scale is passed so hit-testing matches the sign size drawn on
                    // screen.
                    if (clusterSigns.ContainsPoint(point, TileRenderPixelScale(), this))
                    {
                        var s = clusterSigns.GetSignAtPosition(point, TileRenderPixelScale());
                        if (s != null && SignToClusterDict.ContainsKey(s))
                        {
                            var cluster = SignToClusterDict[s];
                            AnimateTo(cluster.GetContainedBounds(), true);
                            return;
                        }
                    }
                }
            }

            // Building hit-testing also runs in clustered mode when no sign was hit, even though
            // the polygons are hidden there.
            var building = GetSelectedBuilding(point);
            if (building != null)
            {
                SelectBuilding(building, true, double.MaxValue, point);
            }
            else
            {
                if (RestrictSelectionToBuildings == false)
                {
                    SelectGPSLocation(point);
                }
                else
                {
                    SelectBuilding(null, maxZoomLevel: double.MaxValue);
                }
            }
        }

        /// <summary>
        /// Restores the normal colour of any highlighted polygon, then reports the tapped point as
        /// a lot entry when the lot cache finds one, or as an entry named "GPS" with ID -1.
        /// </summary>
        public void SelectGPSLocation(Double2 mapSpacePoint)
        {
            //Deselecting buildings if any are selected
            if (SelectedBuildingPolygon != null && PolygonToEntry.ContainsKey(SelectedBuildingPolygon))
            {
                var e = PolygonToEntry[SelectedBuildingPolygon];
                SelectedBuildingPolygon.Color = GetEntryColor(e);
            }
            // The entry's only vertex is the tapped point, so its bounds center is that point.
            var lot = LotCache.Instance.GetLotFromPoint(mapSpacePoint);
            MapEntry me;
            if (lot != null)
            {
                me = new MapEntry(lot.NameAndAlternativeName, lot.MasterID, new List<Double2> { mapSpacePoint });
                me.ObjectType = CalbedexFmObjectTypeEnum.Lot;
            }
            else
                me = new MapEntry("GPS", -1, new List<Double2> { mapSpacePoint });

            PositionSelected?.Invoke(this, me);
            LocationSelected?.Invoke(this, new BuildingMapSelection() { Entry = me, MapPosition = mapSpacePoint });

            // SelectedBuildingPolygon is left as it is; only the entry reference is cleared.
            if (SelectedEntry != null)
            {
                SelectedEntry = null;
            }

            RequestRefresh();
            // In clustered mode the view is centred on the tap while keeping the current zoom.
            if (IsClustered)
            {
                AnimateTo(new MapPosition(me.Bounds.Center, ZoomLevel));
            }
        }


        /// <summary>
        /// A null entry means deselect. Selecting remembers the current view, may animate to the
        /// entry, and highlights its polygon; deselecting restores colour and may animate back.
        /// Both cases raise both events.
        /// </summary>
        void SelectBuilding(MapEntry mapEntry, bool animateToPreviousPosition = true, double maxZoomLevel = double.MaxValue, Double2? mapSpacePoint = null)
        {
            if (SelectedBuildingPolygon != null && PolygonToEntry.ContainsKey(SelectedBuildingPolygon))
            {
                var e = PolygonToEntry[SelectedBuildingPolygon];
                SelectedBuildingPolygon.Color = GetEntryColor(e);
            }

            SelectedEntry = mapEntry;

            if (mapEntry != null)
            {
                // Overwritten on every selection, so after selecting a second building, a
                // deselection returns to the view that was shown when the second one was picked.
                MapPositionPriorToSelect = new MapPosition(Center, ZoomLevel);
                if (ShouldZoomToBoundsForEntry(mapEntry))
                {
                    // The zoom fitted to the entry's bounds is capped by maxZoomLevel;
                    // double.MaxValue means no cap.
                    var zoom = Math.Min(maxZoomLevel, mapEntry.Bounds.ZoomLevel);
                    AnimateTo(new MapPosition(mapEntry.Bounds.Center, zoom));
                }
                var t = Tuple.Create(mapEntry.ObjectType, mapEntry.ID);
                if (BuildingToPolygon.ContainsKey(t))
                {
                    SelectedBuildingPolygon = BuildingToPolygon[t];
                    if (SelectedBuildingPolygon != null)
                    {
                        SelectedBuildingPolygon.Color = GetSelectedEntryColor(mapEntry);
                    }
                }

            }
            else
            {
                if (SelectedBuildingPolygon != null && PolygonToEntry.ContainsKey(SelectedBuildingPolygon))
                {
                    var entry = PolygonToEntry[SelectedBuildingPolygon];
                    SelectedBuildingPolygon.Color = GetEntryColor(entry);
                }

                // Returns to the saved view only if no pan or zoom gesture has cleared it since
                // the selection.
                if (animateToPreviousPosition && MapPositionPriorToSelect != null)
                {
                    AnimateTo(MapPositionPriorToSelect);
                }
            }

            PositionSelected?.Invoke(this, mapEntry);
            if (mapSpacePoint != null)
                LocationSelected?.Invoke(this, new BuildingMapSelection() { Entry = mapEntry, MapPosition = mapSpacePoint.Value });
            else
                LocationSelected?.Invoke(this, new BuildingMapSelection() { Entry = mapEntry });

            RequestRefresh();
        }

        /// <summary>
        /// A null or unknown ID finds no entry and therefore deselects, animating back when a saved
        /// view exists.
        /// </summary>
        public void SelectMapEntry(int? id)
        {
            var b = Buildings.FirstOrDefault(x => x.ID == id);
            SelectBuilding(b);
        }

        /// <summary>
        /// Returns null when no polygon contains the point.
        /// </summary>
        MapEntry GetSelectedBuilding(Double2 pos)
        {
            //In case of overlap, we select the smallest building
            var selection = Buildings.Where(x => Tools2D.PointPolygonIntersection(pos, x.Coordinates));
            // Single hit shortcut; with several overlapping hits, the smallest one wins so inner
            // buildings stay selectable.
            if (selection.Count() == 1)
            {
                return selection.First();
            }
            double area = double.MaxValue;
            MapEntry entry = null;
            foreach (var building in selection)
            {
                // Absolute value, because the signed area depends on vertex winding. Because of
                // the strict comparison, the first of equal-area buildings is kept.
                var a = Math.Abs(Tools2D.Area2D(building.Coordinates));
                if (a < area)
                {
                    area = a;
                    entry = building;
                }
            }
            return entry;
        }

        public void ClusterClicked(MapCluster cluster)
        {
        }

        #region Utils
        /// <summary>
        /// Treats X as latitude and Y as longitude, and computes the great-circle angle with the
        /// spherical law of cosines.
        /// </summary>
        double GetDistance(Double2 point1, Double2 point2)
        {
            var lat1 = point1.X;
            var lon1 = point1.Y;
            var theta = lon1 - point2.Y;
            // Clamping to [-1, 1] keeps Acos from returning NaN when rounding pushes the cosine
            // slightly out of range, for example for identical points.
            var dist = Math.Acos(Math.Max(-1.0, Math.Min(1.0, Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(point2.X))
                          + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(point2.X)) * Math.Cos(Deg2Rad(theta)))));
            // Angle in degrees times 60 × 1.1515 × 1.609344, which is about 111.19 per degree of
            // arc.
            return Rad2Deg(dist) * COLLAPSING_DISTANCE_CONSTANT * 1.1515 * 1.609344;
        }

        static double Deg2Rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        static double Rad2Deg(double rad)
        {
            return rad / Math.PI * 180.0;
        }
        #endregion

        /// <summary>
        /// Both start true so the first Redraw after initialization places the markers.
        /// </summary>
        bool LocationChanged = true;
        bool SelectedLocationChanged = true;

        public Double2 MapToCanvasSpace(Double2 p)
        {
            return tileRender.MapToCanvasSpace(p);
        }

        /// <summary>
        /// Replaces the whole text-sign overlay with the given text, position and colour triples.
        /// Redraw shows these signs only when the map is not clustered.
        /// </summary>
        public void SetTextSigns(List<(string, Double2, uint)> items)
        {
            if (tileRender == null || rendererView == null)
            {
                return;
            }

            lock (rendererView)
            {
                if (TileProvider == null)
                {
                    return;
                }

                // The old overlay is removed from the renderer before a new one is built, so signs
                // from an earlier call are not kept.
                if (signs != null)
                {
                    tileRender.RemoveOverlayElement(signs);
                    signs = null;
                }

                if (signs == null)
                {
                    signs = new TextSignOverlayElement(TileProvider, font);
                    signs.DrawingMode = TextDrawingMode.PerTarget;
                }
                foreach (var e in items)
                {
                    signs.AddSign(e.Item1, e.Item2, e.Item3);
                }
                tileRender.AddOverlayElement(signs);

                RequestRefresh();
            }
        }
    }

    public class MapEntry
    {
        public int ID;
        public string Name;
        public List<Double2> Coordinates;
        public MapPosition Bounds;
        public CalbedexFmObjectTypeEnum ObjectType;
        public double MinLon;
        public double MaxLon;
        public double MinLat;
        public double MaxLat;

        /// <summary>
        /// Coordinates must be non-null and non-empty: Max and Min throw on an empty list.
        /// </summary>
        public MapEntry(string name, int id, List<Double2> coordinates)
        {
            this.ID = id;
            this.Name = name;
            this.Coordinates = coordinates;
            // Center is the mean of all vertices, not the center of the bounding box; for example,
            // vertices (0,0), (0,2) and (2,0) give about (0.67, 0.67).
            var center = new Double2(Coordinates.Sum(x => x.X) / Coordinates.Count, Coordinates.Sum(x => x.Y) / Coordinates.Count);
            MaxLat = Coordinates.Max(x => x.X);
            MinLat = Coordinates.Min(x => x.X);
            MaxLon = Coordinates.Max(x => x.Y);
            MinLon = Coordinates.Min(x => x.Y);
            
            // Bounds pairs that center with a zoom level fitted to the latitude and longitude
            // span, which SelectBuilding uses when zooming to an entry.
            Bounds = new MapPosition(center, MapPosition.ZoomFromLatLongSpan(MinLat, MaxLat, MinLon, MaxLon));
        }
    }
}
