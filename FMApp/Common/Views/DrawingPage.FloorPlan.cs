/*
 * Drives a 2D floor-plan tile view and an optional 3D viewer, reacting to events raised by
 * DrawingPageViewModel. The constructors pick a starting drawing, and the view model later reports
 * a new tile provider. SetProvider then builds the tile view on the main thread the first time, or
 * reuses it, and positions and zooms it from the shared Selection. Choosing a drawing goes through
 * an activity popup while the building's drawing hierarchy downloads, then a tree page whose pick
 * sets the drawing. Room refreshes subscribe to the room cache's change event, start an update and
 * unsubscribe on the first notification. The popup flags and the saved map position are fields
 * that these async handlers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Utilities;
using FM.Models;
using FMApp.Common.ViewModels;
using FMApp.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalsaRo.Geometry2D;
using TileEngine.TileProvider;
using Plugin.Geolocator;
using FM.Common.Views;
using MR.Gestures;
using FM.Service;
using Common.Caching.Synchronization;
using Common.Overlay;
using Common.ViewModels;
using Common.Models;
using Common.Caching;
using System.Threading.Tasks.Dataflow;
using Common.Controls;
using FM.Controls;
using FM.Common.Caching;
using FM.Rooms.Caching;
using FMApp.Common.Models;
using Plugin.Connectivity;
using Common.Extensions;
using Common.BimEngine;
using Common.Views;
using FMApp.Common.Helpers;
using FMApp.Assets.ViewModels;
using FM.Common.ViewModels;

namespace FMApp.Common.Views
{
    public partial class DrawingPage : ExtendedContentPage
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so ViewModel exists and its events are
        /// wired before the drawing is chosen. If the building has a positive BIM base ID and a
        /// floor is set, the floor's default drawing wins when it is above 0; otherwise the first
        /// listed drawing is used. For example, a default of 0 and IDs [12, 15] give 12. Only when
        /// that building or floor test fails does the selection's DrawingInfo ID apply.
        /// </summary>
        public DrawingPage(FMApp.DependencyServices.BimSelection selection = null, Mode mode = Mode.None)
            : this()
        {
            ViewModel.Mode = mode;

            if (selection != null)
            {
                ViewModel.Selection = selection;
            }

            if (ViewModel.Selection?.BuildingFM != null && ViewModel.Selection.BuildingFM.BIM_BuildingBaseID > 0 && ViewModel.Selection.FloorFM != null)
            {
                if (ViewModel.Selection.FloorFM.DrawingMasterIds.Any() || ViewModel.Selection.FloorFM.DefaultDrawingMasterID > 0)
                {
                    int defaultDrawing = ViewModel.Selection.FloorFM.DefaultDrawingMasterID > 0
                        ? ViewModel.Selection.FloorFM.DefaultDrawingMasterID
                        : ViewModel.Selection.FloorFM.DrawingMasterIds.FirstOrDefault();

                    // A constructor cannot await, so the SetDrawing task is started and discarded.
                    _ = ViewModel.SetDrawing(defaultDrawing);
                }
            }
            else if (ViewModel.Selection?.DrawingInfo?.DrawingMasterID > 0)
            {
                _ = ViewModel.SetDrawing(ViewModel.Selection.DrawingInfo.DrawingMasterID);
            }

            // True only in Position3DAssignment mode with a world position; a null selection
            // yields false.
            ViewModel.Open3DOnReady = mode == Mode.Position3DAssignment && selection?.WorldPosition != null;
        }

        SelectFloorPage floorPage;

        global::Common.Controls.ThreeDView CubeView;
        RoomDrawingTileMapView TileView;
        DrawingPageViewModel ViewModel;

        bool IsHorizontalLayout = true;

        DrawingCallout Callout2D;
        DrawingCallout Callout3D;
        Xamarin.Forms.Image CalloutSpot3D;

        ElementFilter ElementFilter;

        Filter Filter = new Filter();

        PolygonOverlayElement selectedRoom;
        List<RoomPolygonMesh> roomPolygons; // Note that this codebase doesn't actually use "rooms", just the room boundary polyons
        List<OverlayElementBase> roomOverlayElements;

        List<SignPosition> signPositions = new List<SignPosition>();

        bool ready;

        FreeViewerHandler FreeViewerHandler;
        bool IsFreeViewerReady;

        AssetMobile selectedAsset;
        BIMElement selectedBimElement;
        int selectedFloorMasterID, selectedBuildingMasterID, selectedDrawingMasterID, selectedRoomMasterID;
        Double2 MapPos;
        bool forcedSelection = false;
        Double2? mapPosSavedForRoom = null;
        /// <summary>
        /// Read and cleared by RoomsUpdated, which then restores mapPosSavedForRoom once and nulls
        /// it.
        /// </summary>
        bool waitingForRoomUpdate = false;
        PopupUpdateRoomsViewModel roomActivityPopupPageViewModel;
        ActivityPopupPage roomActivityPopupPage;
        PopupDrawingSelectionViewModel drawingSelectionActivityPopupPageViewModel;
        ActivityPopupPage drawingSelectionActivityPopupPage;
        /// <summary>
        /// Both are reset at the start of each OpenFloorSelection and checked after its awaits.
        /// </summary>
        bool popupCancelled = false;
        bool pageOpened = false;

        TaskCompletionSource<bool> disposeGPUTcs = null;

        Queue<Action> screenShotQueue = new Queue<Action>();

        public DrawingPage()
        {
            // The view model is created before InitializeComponent so it exists when the XAML is
            // built.
            ViewModel = new DrawingPageViewModel();
            this.SetViewModel(ViewModel);

            InitializeComponent();
            // Removing before adding keeps exactly one subscription from this instance on the
            // shared cache singleton.
            UserCache.Instance.FilterItemCache.CacheChanged -= FilterItemCache_CacheChanged;
            UserCache.Instance.FilterItemCache.CacheChanged += FilterItemCache_CacheChanged;

            ViewModel.DrawingSelectionClicked += ViewModel_DrawingSelectionClicked;
            ViewModel.FilterClicked += ViewModel_FilterClicked;
            ViewModel.RegistrationsUpdated += ViewModel_RegistrationsUpdated;
            ViewModel.ProviderChanged += ViewModel_ProviderChanged;
            ViewModel.UpdatingRooms += ViewModel_UpdateRooms;
            ViewModel.RetryClicked += ViewModel_Retry;
            ViewModel.AugmentedRealityClicked += ViewModel_AugmentedRealityClicked;
            ViewModel.FreeViewerReady += ViewModel_FreeViewerReady;
            ViewModel.Opening3D += ViewModel_Opening3D;
            ViewModel.Closing3D += ViewModel_Closing3D;
            ViewModel.ToggledFullScreen += ViewModel_ToggledFullScreen;
            ViewModel.RemoveCutGizmo += ViewModel_RemoveCutGizmo;
            ViewModel.LoadFreeViewerFailed += ViewModel_LoadFreeViewerFailed;
            ViewModel.MoreClicked += CheckAsset;
            ViewModel.Filter3DClicked += ViewModel_Filter3DClicked;
            ViewModel.RoomsChanged += ViewModel_RoomsChanged;
            ViewModel.ClearFilterClicked += ViewModel_ClearFilterClicked;

            MainGrid.SizeChanged += MainGrid_SizeChanged;

            Expand3DButton.SetPadding(0D);

            SetupFreeViewerHandler();

            // Fires the image registration outbox on a pool thread so construction does not wait
            // for it.
            Task.Run(() =>
            {
                Outbox<FM.Assets.Caching.ImageRegistrationAction>.Instance.Fire(true);
            });

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void ViewModel_ClearFilterClicked(object sender, EventArgs e)
        {
            // Resetting to a fresh Filter and hiding the filter bar touches bound UI state, so it
            // runs on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Filter = new Filter();
                ViewModel.ShowFilterBar = false;
                UpdateRegistrations();
            });
        }

        private void ViewModel_RoomsChanged(object sender, GetRoomPolygonMeshResult rooms)
        {
            roomPolygons = rooms.roomPolygons;
            // Passes the selected room ID along with the polygons so the tile view can mark that
            // room, then asks for a redraw.
            TileView.SetRooms(roomPolygons, ViewModel.SelectedRoomMasterID);
            TileView.RequestRefresh();
        }

        private void ViewModel_Retry(object sender, EventArgs e)
        {
        }

        private void ViewModel_UpdateRooms(object sender, EventArgs e)
        {
            UpdateRooms(sender, e);
        }

        private void UpdateRooms(object sender, EventArgs e)
        {
            // Subscribing before Update means a change raised during the update is still caught;
            // RoomsUpdated unsubscribes itself, so each subscription yields one notification.
            RoomReportCache.Instance.CacheChanged += RoomsUpdated;

            RoomReportCache.Instance.Update(false, true);
        }

        private async Task UnloadedRoomClicked(object sender, EventArgs e)
        {
            // Starts the cache update first and then shows a progress popup, which RoomsUpdated
            // closes when the cache reports a change.
            UpdateRooms(sender, e);

            roomActivityPopupPageViewModel = new PopupUpdateRoomsViewModel();
            roomActivityPopupPage = new ActivityPopupPage(roomActivityPopupPageViewModel, true);
            roomActivityPopupPage.Closed += RoomActivityPopupClosed;
            await Navigation.PushPopupAsyncFixed(roomActivityPopupPage, true);
        }

        private async void RoomActivityPopupClosed(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            await Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Can be raised off the main thread, so popup and map changes are marshalled there.
        /// </summary>
        private void RoomsUpdated(object sender, System.EventArgs e)
        {
            RoomReportCache.Instance.CacheChanged -= RoomsUpdated;

            if (roomActivityPopupPage != null && roomActivityPopupPageViewModel != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    roomActivityPopupPageViewModel.Completed();
                    await Navigation.PopAllPopupAsyncFixed(true);
                });
            }

            if (waitingForRoomUpdate)
            {
                waitingForRoomUpdate = false;

                if (mapPosSavedForRoom != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Replays the position saved before the room data was refreshed; nulling
                        // it afterwards stops a second replay.
                        SetMapPosition(mapPosSavedForRoom.Value);
                        mapPosSavedForRoom = null;
                    });
                }
            }
        }

        private void ViewModel_ProviderChanged(object sender, TileProviderBase provider)
        {
            // Cut is removed when changing drawings
            ViewModel.IsCutting = false;
            // The cut is sent to the 3D view only once the free viewer has reported ready.
            if (IsFreeViewerReady)
            {
                CubeView?.CutAtSelection(ViewModel.IsCutting);
            }
            SetProvider(provider);
        }

        private void ViewModel_DrawingSelectionClicked(object sender, Point anchorPosition)
        {
            CloseCallout2D();

            OpenFloorSelection(ViewModel.Selection.BuildingFM);
        }

        private void ViewModel_FreeViewerReady(object sender, EventArgs e)
        {
            // Ignored unless 3D is shown; setting IsFreeViewerReady here is what later lets
            // ViewModel_ProviderChanged reset the 3D cut.
            if (ViewModel.Showing3D)
            {
                IsFreeViewerReady = true;

                CreateElementFilter(ViewModel.ViewFilterID);
                CubeView.SetScene(ViewModel.Selection.BuildingFM.BIM_BuildingBaseID, ViewModel.FreeModelData);
                CubeView.FreeMode = true;

                UpdateCubeView(true);
            }
        }

        private void ViewModel_LoadFreeViewerFailed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The user sees the alert before the 3D view is closed.
                await DisplayAlert(L.T("Download failed"), L.T("An error occured while downloading drawing models. Please try again."), L.T("OK"));
                Close3D();
            });
        }

        private void CheckAsset(object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Returns early on a null building or when FloorCache has no floors for it. Otherwise it
        /// shows an activity popup and downloads the hierarchy, using the help-desk call when
        /// WS.IsHelpDesk is set. On failure it closes the popup and alerts, unless the user
        /// cancelled. On success it opens the tree page only if the popup was not cancelled and no
        /// page was already opened.
        /// </summary>
        private async void OpenFloorSelection(BuildingInfo building)
        {
            if (building == null)
            {
                return;
            }

            ViewModel.Selection.BuildingFM = building;

            if (FloorCache.Instance.GetFloorsForBuilding(building.MasterID).ToList().Count == 0)
            {
                await DisplayAlert(L.T("No floor plans"), L.T("The selected building does not have any floor plans."), L.T("OK"));
                return;
            }

            RemoveFloorPageEventHandlers();

            List<DrawingHierarchyItem> hierarchy;
            try
            {
                popupCancelled = false;
                pageOpened = false;
                drawingSelectionActivityPopupPageViewModel = new PopupDrawingSelectionViewModel();
                drawingSelectionActivityPopupPage = new ActivityPopupPage(drawingSelectionActivityPopupPageViewModel, true);
                drawingSelectionActivityPopupPageViewModel.Closed += DrawingSelectionActivityPopupPageViewModel_ClosedAsync;
                // The popup's Closed handler sets popupCancelled when the user cancels, which is
                // checked after the download returns.
                await Navigation.PushPopupAsyncFixed(drawingSelectionActivityPopupPage, true);

                if (WS.IsHelpDesk)
                {
                    hierarchy = await WS.S.GetDrawingHierarchyForBuildingForHelpDeskAsync(building.MasterID);
                }
                else
                {
                    hierarchy = await WS.S.GetDrawingHierarchyForBuildingAsync(building.MasterID);
                }

                drawingSelectionActivityPopupPageViewModel.Completed();
                await Navigation.PopAllPopupAsyncFixed(true);
            }
            catch (Exception e)
            {
                drawingSelectionActivityPopupPageViewModel.Completed();
                await Navigation.PopAllPopupAsyncFixed(true);
                if (!popupCancelled)
                {
                    await DisplayAlert(L.T("Download failed"), L.T("An error occured while downloading the drawing list. Please try again."), L.T("OK"));
                }
                return;
            }

            // pageOpened stops a second tree page being pushed when this method overlaps with an
            // earlier call.
            if (popupCancelled || pageOpened)
            {
                return;
            }

            // Passing the current DrawingMasterID lets the tree page know the drawing that is
            // already shown.
            var page = new DrawingSelectionTreePage(DrawingSelectionMode.AllFloors, hierarchy, ViewModel.DrawingMasterID);
            page.DrawingItemSelected += DrawingSelected;
            pageOpened = true;
            await Navigation.PushAsyncFixed(page, true);
        }

        private async void DrawingSelectionActivityPopupPageViewModel_ClosedAsync(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            // Pops only when a popup is actually on the stack, since the download path may already
            // have popped them all.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsyncFixed(false);
            }

            if (e == ActivityPopupViewModelBase.ClosedEvent.Cancelled)
            {
                popupCancelled = true;
            }
        }

        /// <summary>
        /// Unsubscribes from the sender so one tree page delivers one selection. The floor is the
        /// first in the current building whose drawing list contains the chosen ID, or null if none
        /// does. After the drawing loads, the map position, room selection and blue cross are
        /// cleared before the tree page is popped.
        /// </summary>
        private async void DrawingSelected(object sender, HierarchicalDrawingItem hierarchicalDrawingItem)
        {
            ((DrawingSelectionTreePage)sender).DrawingItemSelected -= DrawingSelected;

            var floor = FloorCache.Instance.GetFloorsForBuilding(ViewModel.Selection.BuildingFM.MasterID).FirstOrDefault(f => f.DrawingMasterIds.Contains(hierarchicalDrawingItem.DrawingID));
            ViewModel.Selection.FloorFM = floor;

            await ViewModel.SetDrawing(hierarchicalDrawingItem.DrawingID);
            ViewModel.SetMapPosition(null);
            TileView.SelectedRoomMasterID = null;

            CloseCallout2D();
            TileView?.HideSpot(global::Common.Resources.ResourceManager.Type.CrossBlue);
            await Navigation.PopAsyncFixed(true);
        }

        private void FloorPage_BackgroundClicked(object sender, EventArgs e)
        {
            RemoveFloorPageEventHandlers();
        }

        /// <summary>
        /// Both branches run on the main thread and end with SetTileIsReady. The first call creates
        /// and wires the tile view, and later calls only swap the provider and selection and
        /// reposition.
        /// </summary>
        private void SetProvider(TileProviderBase provider)
        {
            if (TileView == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TileView = new RoomDrawingTileMapView
                    {
                        TileProvider = provider,
                        Selection = ViewModel.Selection,
                        SelectablePosition = true
                    };
                    // The map is hidden whenever the status label is shown, through the negating
                    // converter.
                    TileView.SetBinding(
                        IsVisibleProperty,
                        path: nameof(ViewModel.ShowStatusLabel),
                        mode: BindingMode.OneWay,
                        converter: new global::Common.Converters.NegateBooleanConverter());

                    TileView.Tapped += TileView_Tapped;

                    TileView.OtherThanTappedDetected += TileView_OtherGestureDetected;
                    TileView.ScreenshotTaken += TileView_ScreenshotTaken;

                    TileView.SizeChanged += TileView_SizeChanged;

                    // Grid arguments are left, right, top, bottom, so the view spans columns 0 to
                    // 1 and rows 0 to 1; it is then lowered so the other children of Grid2D stay
                    // above it.
                    Grid2D.Children.Add(TileView, 0, 2, 0, 2);
                    Utilities.LowerChild(Grid2D, TileView);
                    SetupTileViewPosition();

                    ViewModel.SetTileIsReady();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TileView.TileProvider = provider;
                    TileView.Selection = ViewModel.Selection;

                    SetupTileViewPosition();

                    ViewModel.SetTileIsReady();
                });
            }
        }

        /// <summary>
        /// Selection.Center takes priority over Selection.MapPosition as the view center. In
        /// NewCase mode the blue cross is skipped, and the plus spot shows only while 3D is
        /// showing. When the location type is not Position, the ternary passes null and
        /// TileViewShowSpot falls back to Selection.MapPosition.
        /// </summary>
        private void SetupTileViewPosition()
        {
            if (ViewModel.Selection.Center != null)
            {
                TileView.Center = ViewModel.Selection.Center.Value;
            }
            else if (ViewModel.Selection.MapPosition != null)
            {
                TileView.Center = ViewModel.Selection.MapPosition.Value;
            }

            SetZoomLevel();

            if (ViewModel.Mode == Mode.Position3DAssignment || ViewModel.Mode == Mode.NewCase)
            {
                if (ViewModel.Selection.MapPosition != null && ViewModel.Selection.LocationType != LocationType.None && ViewModel.Mode != Mode.NewCase)
                {
                    TileViewShowSpot(global::Common.Resources.ResourceManager.Type.CrossBlue, mapPosition: ViewModel.Selection.LocationType == LocationType.Position ? ViewModel.Selection.MapPosition : null);
                }
                else if (ViewModel.Selection.MapPosition != null && ViewModel.Showing3D)
                {
                    TileViewShowSpot(global::Common.Resources.ResourceManager.Type.SpotPlusForeground, null, null);
                }
            }
            else if (ViewModel.Mode == Mode.AssetRegistration)
            {
                if (ViewModel.Selection.MapPosition != null && ViewModel.Selection.LocationType != LocationType.None)
                {
                    TileViewShowSpot(global::Common.Resources.ResourceManager.Type.CrossBlue);
                }
            }
        }

        /// <summary>
        /// One-shot: unsubscribes, then retries the zoom once the view has a size, covering a
        /// default zoom that came back NaN earlier.
        /// </summary>
        private void TileView_SizeChanged(object sender, EventArgs e)
        {
            TileView.SizeChanged -= TileView_SizeChanged;
            SetZoomLevel();
        }

        /// <summary>
        /// A stored zoom is reused. Otherwise the default is computed, and if it is not NaN it is
        /// written back into Selection so later calls reuse it. A NaN result leaves both the view
        /// and the selection unchanged.
        /// </summary>
        private void SetZoomLevel()
        {
            if (ViewModel.Selection.ZoomLevel != null)
            {
                TileView.ZoomLevel = ViewModel.Selection.ZoomLevel.Value;
            }
            else
            {
                var zoom = TileView.DefaultZoomLevel();
                if (!double.IsNaN(zoom))
                {
                    ViewModel.Selection.ZoomLevel = zoom;
                    TileView.ZoomLevel = zoom;
                }
            }
        }

        private void RemoveFloorPageEventHandlers()
        {
            if (floorPage != null)
            {
                floorPage.BackgroundClicked -= FloorPage_BackgroundClicked;
            }
        }

        private async void ViewModel_FilterClicked(object sender, EventArgs e)
        {
            // The page starts from the current Filter and object type; FilterSelected receives the
            // user's choice.
            var page = new FilterPage(Filter, FilterType.View, ViewContentTypeEnum.DrawingWithObjects, null, ViewModel.ObjectTypeToDisplay);
            page.FilterSelected += FilterSelected;
            await Navigation.PushAsyncFixed(page, true);
        }

        private void FilterSelected(object sender, Common.ViewModels.FilterPageEventArgs e)
        {
            (sender as FilterPage).FilterSelected -= FilterSelected;
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.ObjectTypeToDisplay = e.SelectedObjectType;
                Filter = e.Filter;
                Navigation.PopAsyncFixed(true);
                CloseCallout2D();
            });
        }

        private void TileView_Tapped(object sender, TapEventArgs e)
        {
            // Null or cancelled taps are ignored, as are taps whose center X is NaN, which cannot
            // be mapped.
            if (e == null || e.Cancelled || double.IsNaN(e.Center.X))
            {
                return;
            }

            // Converts the tap from pixel space to map coordinates before it becomes the selected
            // position.
            SetMapPosition(TileView.PixelToMapSpace(e.Center));
        }

        private void TileView_OtherGestureDetected(object sender, EventArgs e)
        {
            // Any other gesture closes the callout and drops the room selection on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                CloseCallout2D();
                TileView.DeselectRoom();
            });
        }

        /// <summary>
        /// The plus spot is only drawn while 3D is showing, and nothing is drawn in full screen.
        /// The spot goes at mapPosition when given, else at Selection.MapPosition, and nothing is
        /// drawn if the selection has no map position. A mapoffset pans the center, so center (100,
        /// 50) with offset (10, -5) becomes (110, 45). Any selected room is then deselected.
        /// </summary>
        private void TileViewShowSpot(global::Common.Resources.ResourceManager.Type type, Double2? mapoffset = null, Double2? mapPosition = null)
        {
            if (type == global::Common.Resources.ResourceManager.Type.SpotPlusForeground && !ViewModel.Showing3D)
            {
                return;
            }

            if (ViewModel.ShowingFullScreen)
            {
                return;
            }

            // The heading follows the 3D camera, mapped into 2D through the selection's mapping,
            // and falls back to 0 when there is no cube view or no mapping.
            var heading = CubeView != null ? (float?)(ViewModel.Selection.Mapping?.To2DHeading(CubeView.CameraDirection) ?? 0) : 0;
            if (ViewModel.Selection.MapPosition != null)
            {
                TileView?.ShowSpot(mapPosition ?? ViewModel.Selection.MapPosition.Value, type, heading);
                if (mapoffset != null)
                {
                    TileView.Center = TileView.Center + mapoffset.Value;
                }

                TileView?.DeselectRoom();
            }
        }
    }
}
