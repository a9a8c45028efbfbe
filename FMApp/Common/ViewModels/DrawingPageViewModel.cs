/*
 * Drives a page that shows a floor drawing as map tiles and can open a 3D and AR view of the same
 * building. It keeps a shared BimSelection and reports work to the page through events instead of
 * touching views: SetDrawing loads the drawing info and raises ProviderChanged, then the page
 * calls SetTileIsReady, which fetches room polygons and may open 3D. Opening 3D is a handshake:
 * Opening3D asks the page to start, and FreeViewerReady fires only after both FreeEngineReady and
 * LoadFreeViewer have run. Sign positions are fetched and kept for callout hit tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.BimEngine.Loader;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using FMApp.Common.ViewModels;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Controls;
using FM.Rooms.Caching;
using FM.Service;
using FMApp.Common.Helpers;
using FMApp.DependencyServices;
using FMApp.ViewModels.Popups;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using TileEngine.TileProvider;
using Xamarin.Forms;

namespace Common.ViewModels
{
    public class DrawingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Added to the Y of a point mapped into 3D, so the camera sits at eye level above the
        /// floor instead of on it.
        /// </summary>
        const double EyeHeight = 1.6;

        /// <summary>
        /// Last result of GetSignPositions, already filtered to this drawing or floor;
        /// GetNearestRegistrations searches this list, so it stays empty until the first fetch.
        /// </summary>
        List<SignPosition> signPositions = new List<SignPosition>();
        /// <summary>
        /// Set by FreeEngineReady; together with FreeModelData it gates DispatchFreeViewerReady.
        /// </summary>
        bool engineReady;

        public event EventHandler<Point> DrawingSelectionClicked;
        public event EventHandler FilterClicked;
        public event EventHandler ClearFilterClicked;
        public event EventHandler RegistrationsUpdated;
        public event EventHandler<TileProviderBase> ProviderChanged;
        public event EventHandler<GetRoomPolygonMeshResult> RoomsChanged;
        public event EventHandler UpdatingRooms;
        public event EventHandler RetryClicked;
        public event EventHandler MoreClicked;
        public event EventHandler Opening3D;
        public event EventHandler Closing3D;
        public event EventHandler ToggledFullScreen;
        public event EventHandler RemoveCutGizmo;
        public event EventHandler<Filter3DArguments> Filter3DClicked;
        public event EventHandler AugmentedRealityClicked;
        public event EventHandler FreeViewerReady;
        public event EventHandler LoadFreeViewerFailed;

        /// <summary>
        /// The commands only raise events or flip state; the page subscribes to the events and does
        /// the view work.
        /// </summary>
        public DrawingPageViewModel()
        {
            ButtonsPadding = CalbedexUtil.IPhoneXVerticalOffset;
            FilterCommand = new Command(() => FilterClicked?.Invoke(this, EventArgs.Empty));
            ClearFilterCommand = new Command(() => ClearFilterClicked?.Invoke(this, EventArgs.Empty));
            // The tap sends a default Point, so handlers get no tap position from this command.
            DrawingSelectionTappedCommand = new Command(() => DrawingSelectionClicked?.Invoke(this, new Point()));
            RetryCommand = new Command(() =>
            {
                RetryClicked?.Invoke(this, EventArgs.Empty);
                // Retry reloads the current drawing without awaiting it; SetDrawing's own catch
                // reports any failure.
                _ = SetDrawing(DrawingMasterID);
            });
            Open3DCommand = new Command(Open3DHandler);
            Close3DCommand = new Command(() =>
            {
                // Leaving 3D also leaves full screen, so the filter button, the filter bar and the
                // drawing selection come back.
                Showing3D = false;
                ShowingFullScreen = false;
                Closing3D?.Invoke(this, EventArgs.Empty);
            });
            ToggleFullScreenCommand = new Command(() =>
            {
                ShowingFullScreen = !ShowingFullScreen;
                ToggledFullScreen?.Invoke(this, EventArgs.Empty);
            });
            RemoveCutGizmoCommand = new Command(() =>
            {
                IsCutting = false;
                RemoveCutGizmo?.Invoke(this, EventArgs.Empty);
            });
            // Filters are fetched each time the command runs; if GetViewFilters fails, the
            // arguments carry null.
            Filter3DCommand = new Command(async () => Filter3DClicked?.Invoke(this, new Filter3DArguments(await GetViewFilters(), true)));
            AugmentedRealityCommand = new Command(() => AugmentedRealityClicked?.Invoke(this, EventArgs.Empty));

            var augmentedReality = DependencyService.Get<IAugmentedRealityService>();
            // Without an AR service the reason is fixed here. Otherwise IsSupported reports it
            // through its callback, which may run later, and a null reason means AR is supported.
            if (augmentedReality == null)
            {
                ARNotSupportedReason = L.T("AR is not supported on this device.");
            }
            else
            {
                augmentedReality.IsSupported((supported, reason) => ARNotSupportedReason = supported ? null : reason);
            }
        }

        #region Commands
        public ICommand FilterCommand { get; }
        public ICommand ClearFilterCommand { get; }
        public ICommand DrawingSelectionTappedCommand { get; }
        public ICommand RetryCommand { get; }
        public ICommand Open3DCommand { get; }
        public ICommand Close3DCommand { get; }
        public ICommand ToggleFullScreenCommand { get; }
        public ICommand RemoveCutGizmoCommand { get; }
        public ICommand Filter3DCommand { get; }
        public ICommand AugmentedRealityCommand { get; }
        #endregion

        #region Selection
        BimSelection selection;
        /// <summary>
        /// Replacing the selection also refreshes the page title and the breadcrumb, which read the
        /// floor and the building from it.
        /// </summary>
        public BimSelection Selection
        {
            get => selection;
            set
            {
                selection = value;
                OnPropertyChanged();
                UpdateFloatBarLabelText();
            }
        }

        Mode mode = Mode.Tasks;
        public Mode Mode
        {
            get => mode;
            // None is never stored: assigning it falls back to Tasks.
            set => mode = value == Mode.None ? Mode.Tasks : value;
        }

        public int DrawingMasterID { get; private set; }

        public int? SelectedRoomMasterID { get; set; }

        CalbedexFmObjectTypeEnum objectTypeToDisplay = CalbedexFmObjectTypeEnum.WorkOrder;
        public CalbedexFmObjectTypeEnum ObjectTypeToDisplay
        {
            get => objectTypeToDisplay;
            set
            {
                // Any assignment, even of the same value, makes the page reload registrations.
                objectTypeToDisplay = value;
                RegistrationsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// DrawingMasterID is set at the start of SetDrawing, so this turns true before the drawing
        /// has finished loading.
        /// </summary>
        public bool CanShowRegistrations => DrawingMasterID > 0;

        /// <summary>
        /// Creating needs no creation block plus at least one of the two edit permissions.
        /// </summary>
        public bool CanCreateRegistrations => !UserCache.Instance.Settings.NoCreationAccess
            && (UserCache.Instance.Settings.AllowEditPreventiveMaintenance || UserCache.Instance.Settings.AllowEditBuildingParts);

        public FormattedString DrawingBreadcrumb => DrawingUtilities.GetFormattedBreadcrumbLabel(Selection?.BuildingFM, Selection?.FloorFM);

        public void UpdateFloatBarLabelText()
        {
            // The title becomes null when no floor is selected.
            PageTitle = Selection?.FloorFM?.Name;
            OnPropertyChanged(nameof(DrawingBreadcrumb));
        }

        public void SetMapPosition(Double2? mapPosition)
        {
            // Writes straight into the shared selection, so Selection must already be set.
            Selection.MapPosition = mapPosition;
        }
        #endregion

        #region Page state
        double buttonsPadding;
        public double ButtonsPadding
        {
            get => buttonsPadding;
            set
            {
                buttonsPadding = value;
                OnPropertyChanged();
                // TranslationY mirrors this value, so both are announced together.
                OnPropertyChanged(nameof(TranslationY));
            }
        }

        public double TranslationY => ButtonsPadding;

        public bool EnableStatusBar => true;

        bool isDrawingSelected;
        public bool IsDrawingSelected
        {
            get => isDrawingSelected;
            private set
            {
                isDrawingSelected = value;
                OnPropertyChanged();
                On3DStateChanged();
            }
        }

        bool isLoadingRegistrations;
        public bool IsLoadingRegistrations
        {
            get => isLoadingRegistrations;
            private set
            {
                isLoadingRegistrations = value;
                OnPropertyChanged();
            }
        }

        string statusLabel;
        public string StatusLabel
        {
            get => statusLabel;
            private set
            {
                statusLabel = value;
                OnPropertyChanged();
            }
        }

        string statusDetail;
        public string StatusDetail
        {
            get => statusDetail;
            private set
            {
                statusDetail = value;
                OnPropertyChanged();
            }
        }

        bool showRetryButton;
        public bool ShowRetryButton
        {
            get => showRetryButton;
            private set
            {
                showRetryButton = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while busy even when no label is set.
        /// </summary>
        public bool ShowStatusLabel => !string.IsNullOrEmpty(StatusLabel) || IsBusy;

        public Color PageStatusBackgroundColor => string.IsNullOrEmpty(StatusLabel) ? Color.Transparent : Color.White;

        /// <summary>
        /// Sets all four status values together. The derived ShowStatusLabel and
        /// PageStatusBackgroundColor have no setters, so they are announced here. For example,
        /// SetDrawing starts with a label, no detail, busy and no retry, and on success clears
        /// everything.
        /// </summary>
        void SetStatus(string label, string detail, bool busy, bool canRetry)
        {
            StatusLabel = label;
            StatusDetail = detail;
            ShowRetryButton = canRetry;
            IsBusy = busy;
            OnPropertyChanged(nameof(ShowStatusLabel));
            OnPropertyChanged(nameof(PageStatusBackgroundColor));
        }

        string filterText;
        public string FilterText
        {
            get => filterText;
            set
            {
                filterText = value;
                OnPropertyChanged();
            }
        }

        string filterSubText;
        public string FilterSubText
        {
            get => filterSubText;
            set
            {
                filterSubText = value;
                OnPropertyChanged();
            }
        }

        bool showFilterButton = true;
        public bool ShowFilterButton
        {
            // Hidden in full screen whatever was assigned; ShowingFullScreen re-announces this
            // flag when it changes.
            get => showFilterButton && !ShowingFullScreen;
            set
            {
                showFilterButton = value;
                OnPropertyChanged();
            }
        }

        bool showFilterBar;
        public bool ShowFilterBar
        {
            // Same full-screen rule as ShowFilterButton.
            get => showFilterBar && !ShowingFullScreen;
            set
            {
                showFilterBar = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDrawingSelection => !ShowingFullScreen;
        #endregion

        #region Drawing
        /// <summary>
        /// Loads one drawing into the selection and hands a tile provider to the page.
        /// IsDrawingSelected stays false until the page calls SetTileIsReady. A drawing with no
        /// content ends with a message and no retry. Errors are reported and become a status with a
        /// retry button.
        /// </summary>
        public async Task SetDrawing(int drawingMasterID)
        {
            DrawingMasterID = drawingMasterID;
            IsDrawingSelected = false;
            SetStatus(L.T("Loading drawing"), null, true, false);
            try
            {
                // Drawing info is fetched again only for a different drawing, and then the stored
                // position, center and zoom belong to the old drawing, so they are cleared.
                // Reloading the same drawing keeps them.
                if (Selection.DrawingInfo?.DrawingMasterID != drawingMasterID)
                {
                    Selection.DrawingInfo = await WS.S.GetDrawingInfoAsync(drawingMasterID);
                    Selection.MapPosition = null;
                    Selection.Center = null;
                    Selection.ZoomLevel = null;
                }

                if (Selection.DrawingInfo.Status == DrawingStatusEnum.NoDrawing)
                {
                    SetStatus(CalbedexUtil.NoDrawingsToBrowseMessage, null, false, false);
                    return;
                }

                // The cast expects CreateProvider to return a DrawingTileProvider; any other type
                // throws and lands in the catch.
                var provider = (DrawingTileProvider)await RoomDrawingTileMapView.CreateProvider(Selection.DrawingInfo);
                // The center is the kept center if there is one, else the map position, else the
                // middle of the drawing. For example, a 4000 by 3000 provider with neither set
                // centers on (2000, 1500).
                Selection.Center = Selection.Center ?? Selection.MapPosition ?? new Double2(provider.Width, provider.Height) / 2;
                UpdateFloatBarLabelText();
                SetStatus(null, null, false, false);
                ProviderChanged?.Invoke(this, provider);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
                SetStatus(CalbedexUtil.GetErrorText(), L.T("The drawing could not be loaded."), false, true);
            }
        }

        /// <summary>
        /// Called once the tiles are shown. It marks the drawing selected and updates the room
        /// report placement, using 0 where the building or floor is missing. It asks the page to
        /// refresh rooms and registrations, then fetches room meshes. A failed fetch is only
        /// reported, and 3D still opens if Open3DOnReady asks for it.
        /// </summary>
        public async void SetTileIsReady()
        {
            IsDrawingSelected = true;
            RoomReportCache.Instance.UpdatePlacement(Selection.BuildingFM?.MasterID ?? 0, Selection.FloorFM?.MasterID ?? 0);
            UpdatingRooms?.Invoke(this, EventArgs.Empty);
            RegistrationsUpdated?.Invoke(this, EventArgs.Empty);

            try
            {
                RoomsChanged?.Invoke(this, await WS.S.GetRoomPolygonMeshAsync(DrawingMasterID));
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
            }

            if (Open3DOnReady && !Showing3D)
            {
                Open3DHandler();
            }
        }

        public void OnLeavePage()
        {
            // Requests an abort of any model load for this building; nothing happens when there is
            // no BIM building.
            if (Selection?.BuildingFM?.BIM_BuildingBaseID > 0)
            {
                Loader.RequestAbort(Selection.BuildingFM.BIM_BuildingBaseID);
            }
        }
        #endregion

        #region Registrations
        /// <summary>
        /// Fetches all sign positions and keeps those of the displayed sign type that lie on this
        /// drawing, or on the current floor when one is known; floor 0 matches nothing by floor. On
        /// failure the previous list is kept and returned. The loading flag is cleared in finally,
        /// so an exception cannot leave it set.
        /// </summary>
        public async Task<List<SignPosition>> GetSignPositions()
        {
            IsLoadingRegistrations = true;
            try
            {
                var type = SignType(ObjectTypeToDisplay);
                var floor = Selection?.FloorFM?.MasterID ?? 0;
                signPositions = (await WS.S.GetSignPositionsAsync())
                    .Where(x => x.ObjectType == type && (x.DrawingMasterID == DrawingMasterID || (floor > 0 && x.FloorMasterID == floor)))
                    .ToList();

                // The filter items follow the positions just kept, under the drawing page filter
                // type.
                FetchFilterItems(signPositions, type, FilterType.DrawingPageFilter);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
            }
            finally
            {
                IsLoadingRegistrations = false;
            }
            return signPositions;
        }

        // The cache is shared by the pages in the stack, so its data stays while it is fetched again: a page fetching
        // at the same time (appearing while a filter is applied, the locations page under a plan) never finds it emptied
        internal static void FetchFilterItems(List<SignPosition> positions, CalbedexFmObjectTypeEnum type, FilterType filterType)
        {
            var filterItemCache = UserCache.Instance.FilterItemCache;
            var ids = positions.Select(x => x.MasterID).ToList();
            var held = filterItemCache.IdAndType;
            // The cache key is replaced only when there are ids and the held key differs in the
            // ids, their order, the object type or the filter type. An empty list keeps the old
            // key.
            if (ids.Any() && (held?.MasterIDs == null || held.ObjectType != type || held.FilterType != filterType || !held.MasterIDs.SequenceEqual(ids)))
            {
                filterItemCache.IdAndType = new IdAndType { MasterIDs = ids, ObjectType = type, FilterType = filterType };
            }
            // With no positions the update still runs and is told to fire its changed event;
            // otherwise fireChanged is false. The update is queued on the main thread whatever
            // thread called this.
            var none = !positions.Any();
            Device.BeginInvokeOnMainThread(() => filterItemCache.Update(ignoreTimelimit: true, fireChanged: none));
        }

        /// <summary>
        /// Hit test over the kept sign positions. Each item found gets a callout type id mapped
        /// from its sign type; for example, a BP_BuildingPart sign shows as AssetOne.
        /// </summary>
        public List<DrawingCalloutItem> GetNearestRegistrations(Double2 canvasPosition, Func<Double2, Double2> mapToCanvasSpace, double zoomLevel)
        {
            return DrawingUtilities.GetNearestRegistrations(signPositions, canvasPosition, mapToCanvasSpace, zoomLevel)
                .Select(x => (DrawingCalloutItem)new FMDrawingCalloutItem(x) { TypeID = (int)CalloutType(x.ObjectType) })
                .ToList();
        }

        /// <summary>
        /// Collapses object types to three sign types. Help desk, inspection and ticket types
        /// become OAM_HelpDeskEntry, asset and building part types become BP_BuildingPart, and
        /// everything else, WorkOrder included, becomes OAM_WorkOrder.
        /// </summary>
        internal static CalbedexFmObjectTypeEnum SignType(CalbedexFmObjectTypeEnum objectType)
        {
            switch (objectType)
            {
                case CalbedexFmObjectTypeEnum.HelpDeskEntry:
                case CalbedexFmObjectTypeEnum.PeriodicalInspection:
                case CalbedexFmObjectTypeEnum.Ticket:
                case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry:
                    return CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry;
                case CalbedexFmObjectTypeEnum.Asset:
                case CalbedexFmObjectTypeEnum.AssetOne:
                case CalbedexFmObjectTypeEnum.AssetPart:
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return CalbedexFmObjectTypeEnum.BP_BuildingPart;
                default:
                    return CalbedexFmObjectTypeEnum.OAM_WorkOrder;
            }
        }

        /// <summary>
        /// Goes the other way for display: it maps a sign type to one object type.
        /// OAM_HelpDeskEntry shows as PeriodicalInspection, BP_BuildingPart as AssetOne, and
        /// anything else as WorkOrder.
        /// </summary>
        static CalbedexFmObjectTypeEnum CalloutType(CalbedexFmObjectTypeEnum signType)
        {
            switch (signType)
            {
                case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry:
                    return CalbedexFmObjectTypeEnum.PeriodicalInspection;
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return CalbedexFmObjectTypeEnum.AssetOne;
                default:
                    return CalbedexFmObjectTypeEnum.WorkOrder;
            }
        }
        #endregion

        #region 3D
        bool showing3D;
        public bool Showing3D
        {
            get => showing3D;
            set
            {
                showing3D = value;
                // Closing 3D clears its status label; Open3DHandler sets a new one if the model
                // still has to load.
                if (!value)
                {
                    Status3DLabel = null;
                }
                On3DStateChanged();
            }
        }

        bool showingFullScreen;
        public bool ShowingFullScreen
        {
            get => showingFullScreen;
            set
            {
                // These three flags read this value but have no setters of their own, so they are
                // announced here.
                showingFullScreen = value;
                OnPropertyChanged(nameof(ShowFilterButton));
                OnPropertyChanged(nameof(ShowFilterBar));
                OnPropertyChanged(nameof(ShowDrawingSelection));
            }
        }

        bool isCutting;
        public bool IsCutting
        {
            get => isCutting;
            set
            {
                isCutting = value;
                // Only the remove-cut button depends on this flag.
                OnPropertyChanged(nameof(ShowRemoveCutButton));
            }
        }

        /// <summary>
        /// When true, SetTileIsReady opens 3D once the drawing is ready, unless 3D is already
        /// showing.
        /// </summary>
        public bool Open3DOnReady { get; set; }

        public int ViewFilterID { get; set; }

        /// <summary>
        /// Null when there is no selection or building, which is why Show3DButton compares it with
        /// true.
        /// </summary>
        public bool? FreeModeSupported => Selection?.BuildingFM?.BIM_BuildingBaseID > 0;

        LoadedModelData freeModelData;
        public LoadedModelData FreeModelData
        {
            get => freeModelData;
            private set
            {
                // Only the AR button's enabled state depends on this, so only that flag is
                // announced.
                freeModelData = value;
                OnPropertyChanged(nameof(EnableAugmentedRealityButton));
            }
        }

        /// <summary>
        /// Null means supported; it is set from the constructor, possibly through a later callback.
        /// </summary>
        public string ARNotSupportedReason { get; private set; }

        public bool Show3DView => Showing3D;
        /// <summary>
        /// The 3D button needs a ready drawing, 3D closed and a BIM building.
        /// </summary>
        public bool Show3DButton => IsDrawingSelected && !Showing3D && FreeModeSupported == true;
        public bool Show3DButtonPopover => Show3DButton;
        public bool ShowCloseButton => Showing3D;
        public bool ShowFullScreenButton => Showing3D;
        public bool Show3DFilterButton => Showing3D;
        public bool ShowRemoveCutButton => Showing3D && IsCutting;
        public bool ShowAugmentedRealityButton => Showing3D && UserCache.Instance.Settings.ARModeEnabled;
        /// <summary>
        /// AR stays disabled until LoadFreeViewer has stored model data.
        /// </summary>
        public bool EnableAugmentedRealityButton => FreeModelData != null;

        string status3DLabel;
        public string Status3DLabel
        {
            get => status3DLabel;
            private set
            {
                status3DLabel = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowStatus3DLabel));
            }
        }

        public string Status3DDetail => null;

        public bool ShowStatus3DLabel => !string.IsNullOrEmpty(Status3DLabel);

        /// <summary>
        /// Announces each flag derived from Showing3D or IsDrawingSelected; they are computed and
        /// have no setters, so nothing else notifies for them.
        /// </summary>
        void On3DStateChanged()
        {
            foreach (var name in new[] { nameof(Showing3D), nameof(Show3DView), nameof(Show3DButton), nameof(ShowCloseButton), nameof(ShowFullScreenButton),
                nameof(Show3DFilterButton), nameof(ShowRemoveCutButton), nameof(ShowAugmentedRealityButton) })
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// A property returning the open action, so the action can be passed around or called
        /// directly. It does nothing while 3D is showing. It shows a loading label only while no
        /// model data exists, and leaves the actual opening to Opening3D subscribers; Showing3D is
        /// not set here.
        /// </summary>
        public Action Open3DHandler => () =>
        {
            if (Showing3D)
            {
                return;
            }
            if (FreeModelData == null)
            {
                Status3DLabel = L.T("Loading 3D model");
            }
            Opening3D?.Invoke(this, EventArgs.Empty);
        };

        /// <summary>
        /// Engine half of the ready handshake; engineReady is never reset, so once set it stays
        /// true for the life of the view model.
        /// </summary>
        public Action FreeEngineReady => () =>
        {
            engineReady = true;
            DispatchFreeViewerReady();
        };

        /// <summary>
        /// Model half of the handshake. Without a BIM building it clears the label and raises
        /// LoadFreeViewerFailed. Otherwise it records the building's element index folder and fires
        /// the ready event if the engine is already up.
        /// </summary>
        public void LoadFreeViewer(bool downloaded = false)
        {
            var bimBuildingBaseID = Selection?.BuildingFM?.BIM_BuildingBaseID ?? 0;
            if (bimBuildingBaseID <= 0)
            {
                Status3DLabel = null;
                LoadFreeViewerFailed?.Invoke(this, EventArgs.Empty);
                return;
            }

            FreeModelData = new LoadedModelData { ElementsDirName = ModelDownloadViewModel.ElementsFolder(bimBuildingBaseID) };
            DispatchFreeViewerReady();
        }

        /// <summary>
        /// Fires only when both halves are present, so FreeEngineReady and LoadFreeViewer can be
        /// called in either order. It fires again on each later call once both are set.
        /// </summary>
        void DispatchFreeViewerReady()
        {
            if (!engineReady || FreeModelData == null)
            {
                return;
            }
            Status3DLabel = null;
            FreeViewerReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resolves the BIM building from its base id, then that building's element filters; any
        /// failure is reported and gives null.
        /// </summary>
        async Task<List<BIMProxy.ViewElementFilter>> GetViewFilters()
        {
            try
            {
                var building = await WS.Bim.BuildingGetByBaseIDAsync(Selection.BuildingFM.BIM_BuildingBaseID, false);
                return await WS.Bim.ElementFilterGetForBuildingAsync(building.ID);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
                return null;
            }
        }

        /// <summary>
        /// Maps a drawing point into the model and lifts it by EyeHeight; for example, a point
        /// mapping to (10, 0, 5) gives (10, 1.6, 5). Selection.Mapping builds a new mapping from
        /// the drawing info on each access.
        /// </summary>
        public Double3 Get3DPosition(Double2 mapPosition)
        {
            return Selection.Mapping.To3D(mapPosition) + new Double3(0, EyeHeight, 0);
        }

        /// <summary>
        /// Finds a tapped element's display name in two steps: first from the local element index,
        /// then, when a unique id is found, from the server. The callback runs once. It runs at
        /// once with only the name when no unique id is known, and otherwise from the server
        /// result. On a server error it still gets the local name, with no report or element.
        /// </summary>
        public void GetElementName(int elementID, Action<string, AssetReport, BIMElement> callback)
        {
            // The selection is updated before any lookup, and the external id of a previous
            // element is cleared.
            Selection.ElementID = elementID;
            Selection.ElementExternalID = null;
            var (name, uniqueID) = FreeModelData?.ElementsDirName == null
                ? (null, null)
                : LuceneElementBase.GetBimElementName(FreeModelData.ElementsDirName, elementID, DaluxUtil.ReportError);
            // Falls back to a generic label when the index has no name or no model data is loaded.
            Selection.ElementName = name ?? L.T("BIM element");
            Selection.ElementUniqueID = uniqueID;

            if (uniqueID == null)
            {
                callback(Selection.ElementName, null, null);
                return;
            }

            WS.S.BeginCheckBIMUniqueID(Selection.BuildingFM.BIM_BuildingBaseID, uniqueID, (e, x) => callback(Selection.ElementName, null, null), r =>
            {
                // Server values win: the server's unique id becomes the external id, and its
                // element name replaces the local one when present.
                Selection.ElementExternalID = r.UniqueID;
                Selection.ElementName = r.BIMElement?.Name ?? Selection.ElementName;
                callback(Selection.ElementName, r.AssetReport, r.BIMElement);
            });
        }
        #endregion
    }
}
