/*
 * Runs the 3D half of the drawing page: it places the 3D view beside or below the 2D drawing,
 * opens and closes the free 3D model, and handles taps on 3D elements with a callout offering
 * peel, cut, info and create actions. UpdateLayout sizes the grid and is called again whenever 3D
 * is shown or hidden. Create from the callout first asks TakeScreenshots for a 2D and a 3D
 * capture. The capture callback waits in screenShotQueue until the ScreenshotTaken handlers see
 * every needed image. The Selection on the view model carries the chosen element, click data and
 * screenshot bytes from the tap to the new asset or work order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using DaluxID.ClientLib;
using FFImageLoading;
using FFImageLoading.Transformations;
using FM.Common.Caching;
using FM.Rooms.Caching;
using FM.Controls;
using FM.Service;
using Rg.Plugins.Popup.Extensions;
using Common;
using Common.Extensions;
using Common.Resources;
using Common.Utilities;
using Common.Models;
using Common.Controls;
using Common.BimEngine;
using Common.BimEngine.Loader;
using Common.DependencyServices;
using FMApp.Assets.Views;
using FMApp.Common.Helpers;
using FMApp.Common.ViewModels;

namespace FMApp.Common.Views
{
    public partial class DrawingPage : global::Common.Controls.ExtendedContentPage
    {
        /// <summary>
        /// Places Grid3D and Grid2D inside MainGrid and sizes the extra row or column for the 3D
        /// view. All the work is posted to the main thread, so callback runs after the layout is
        /// applied, not before this method returns.
        /// </summary>
        private void UpdateLayout(bool cubeVisible, Action callback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The cube view is created lazily on the first layout, so every later line can use
                // CubeView without a null check.
                if (CubeView == null)
                {
                    CreateCubeView();
                }

                if (cubeVisible && !Grid3D.Children.Contains(CubeView))
                {
                    Grid3D.Children.Add(CubeView);
                    // Lowering the child keeps the 3D view behind the other children of Grid3D,
                    // such as the expand and close buttons.
                    Utilities.LowerChild(Grid3D, CubeView);
                }

                var mGrid = MainGrid;

                // Before the first layout pass the grid reports negative sizes; nothing is sized
                // then, and callback is not invoked.
                if (mGrid.Width < 0 || mGrid.Height < 0)
                {
                    return;
                }

                // A square grid counts as horizontal, so the 3D view goes in the right column.
                IsHorizontalLayout = mGrid.Width >= mGrid.Height;

                if (IsHorizontalLayout) // 3D on right
                {
                    // 0.5 border on 3D
                    CubeView.Padding = new Thickness(0.5, 0, 0, 0);

                    // draw in right column
                    Grid.SetRow(Grid3D, 0);
                    Grid.SetColumn(Grid3D, 1);
                    // Only one of row 1 and column 1 is used at a time; the other is collapsed to
                    // zero so the 3D view never takes space twice.
                    mGrid.RowDefinitions[1].Height = 0;

                    // match height for square drawing if 3D visible
                    mGrid.ColumnDefinitions[1].Width = cubeVisible
                                                       ? (ViewModel.ShowingFullScreen
                                                          ? mGrid.Width
                                                          : Math.Min(mGrid.Width * 2 / 3, mGrid.Height))
                                                       : 0;
                }
                else // 3D at bottom
                {
                    // 0.5 border on 3D
                    CubeView.Padding = new Thickness(0, 0.5, 0, 0);

                    // draw in bottom row
                    Grid.SetRow(Grid3D, 1);
                    Grid.SetColumn(Grid3D, 0);
                    mGrid.ColumnDefinitions[1].Width = 0;

                    // match width for square drawing if 3d visible
                    mGrid.RowDefinitions[1].Height = cubeVisible
                                                     ? ViewModel.ShowingFullScreen
                                                       ? mGrid.Height
                                                       : Math.Min(mGrid.Width, mGrid.Height * 2 / 3)
                                                     : 0;
                }

                // set the column for the tileview
                // based on whether cube is shown fullscreen or not
                int drawingGridIndex = ViewModel.ShowingFullScreen && cubeVisible ? 1 : 0;
                // Index 1 sets both row and column, so in full screen the drawing lands in the
                // collapsed cell and is hidden behind the 3D view.
                Grid.SetRow(Grid2D, drawingGridIndex);
                Grid.SetColumn(Grid2D, drawingGridIndex);

                // refresh views
                TileView?.RequestRefresh();

                // refresh 3D if visible
                if (cubeVisible)
                {
                    CubeView?.RequestRefresh(true);
                }

                // The button placement below follows the Show3DView binding set in CreateCubeView,
                // not the cubeVisible argument.
                if (CubeView.IsVisible)
                {
                    Expand3DButton.VerticalOptions = IsHorizontalLayout
                                                     ? LayoutOptions.Center
                                                     : LayoutOptions.Start;
                    Expand3DButton.HorizontalOptions = IsHorizontalLayout
                                                       ? LayoutOptions.Start
                                                       : LayoutOptions.Center;
                    if (ViewModel.ShowingFullScreen)
                    {
                        // In full screen the expand button is pushed clear of the device safe area
                        // plus 4 units and turned to point back toward the restored layout.
                        var padding = DependencyServiceFactory.AppUtils.GetSafeAreaInset().Top + 4;
                        Expand3DButton.TranslationY = IsHorizontalLayout ? 0 : padding;
                        Expand3DButton.TranslationX = IsHorizontalLayout ? padding : 0;
                        Expand3DButton.Rotation = IsHorizontalLayout ? 90 : 180;
                    }
                    else
                    {
                        // In split view the button is pulled 10 units toward the drawing, so it
                        // sits on the border between the two views.
                        Expand3DButton.TranslationY = IsHorizontalLayout ? 0 : -10;
                        Expand3DButton.TranslationX = IsHorizontalLayout ? -10 : 0;
                        Expand3DButton.Rotation = IsHorizontalLayout ? -90 : 0;
                    }

                    // Only iOS in horizontal layout uses the view model's button padding; every
                    // other case uses a fixed 4.
                    Close3DButton.TranslationY = IsHorizontalLayout && Device.RuntimePlatform == Device.iOS
                                                 ? ViewModel.ButtonsPadding
                                                 : 4;
                }

                // Elevation control is enabled only in full screen 3D.
                CubeView.AllowElevationControl = ViewModel.ShowingFullScreen;
                UpdateButtonMargins();

                callback?.Invoke();
            });
        }

        /// <summary>
        /// Wires the free viewer's download and model events to the page. Each handler either loads
        /// the model into the view model or closes 3D.
        /// </summary>
        private void SetupFreeViewerHandler()
        {
            // The handler keeps a reference to this page through Page.
            FreeViewerHandler = new FreeViewerHandler { Page = this };
            FreeViewerHandler.ModelReady += (sender, args) =>
            {
                ViewModel.LoadFreeViewer();

                // Once the model is ready, the structural pin marks the 3D position on the 2D
                // drawing; Close3D hides it again.
                TileViewShowSpot(global::Common.Resources.ResourceManager.Type.pin_structural);
            };
            FreeViewerHandler.DownloadClosed += (sender, args) =>
            {
                Close3D();
            };
            FreeViewerHandler.DownloadSucceeded += (sender, args) =>
            {
                // A finished download reloads the viewer only if 3D is still open, so a download
                // that completes after the user closed 3D does not reopen it.
                if (ViewModel.Showing3D)
                {
                    ViewModel.LoadFreeViewer(true);
                }
            };
            FreeViewerHandler.DownloadDeclined += (sender, args) =>
            {
                Close3D();
            };
            // Before the model changes, a scene with an empty node list is set for the building,
            // so the view shows nothing from the previous model while the new one loads.
            FreeViewerHandler.WillUpdateModel += (sender, args) =>
            {
                if (ViewModel.FreeModelData != null)
                {
                    var renderData = new LoadedModelData();
                    renderData.Nodes = new List<BimServer.Rendering.SlimNode>();
                    CubeView.SetScene(ViewModel.Selection.BuildingFM.MasterID, renderData);
                }
            };
        }

        /// <summary>
        /// Starts the free 3D viewer for the selected building. It does nothing unless the view
        /// supports free mode, the handler from SetupFreeViewerHandler exists and the building has
        /// a positive BIM base ID.
        /// </summary>
        private void OpenFree3D()
        {
            if (!CubeView.CanFreeMode || FreeViewerHandler == null)
            {
                return;
            }

            if (ViewModel.Selection.BuildingFM.BIM_BuildingBaseID <= 0)
            {
                return;
            }

            FreeViewerHandler.BIMBuildingBaseID = ViewModel.Selection.BuildingFM.BIM_BuildingBaseID;
            FreeViewerHandler.Start();

            TileViewShowSpot(global::Common.Resources.ResourceManager.Type.pin_structural);

            // While the view model waits to open 3D on ready, picking stays off, so taps cannot
            // select elements before the model is shown.
            CubeView.PickingEnabled = !ViewModel.Open3DOnReady;
        }

        /// <summary>
        /// Hides the structural pin and collapses the 3D area. The free viewer's closed and
        /// declined events also use this path.
        /// </summary>
        private void Close3D()
        {
            TileView?.HideSpot(global::Common.Resources.ResourceManager.Type.pin_structural);

            ViewModel.Showing3D = false;
            UpdateLayout(ViewModel.Showing3D);
        }

        /// <summary>
        /// The filter is made once per page and reset to the model's highest ID. Later calls reuse
        /// it and only load another filter file, so the first call needs FreeModelData to be
        /// loaded.
        /// </summary>
        private void CreateElementFilter(int filterid)
        {
            if (ElementFilter == null)
            {
                ElementFilter = new ElementFilter(CubeView.engine);
                ElementFilter.Reset(ViewModel.FreeModelData.MaxID);
            }

            // The view is redrawn only when the filter file has been applied, not right after this
            // call.
            ElementFilter.SetFromFile(ViewModel.Selection.BuildingFM.BIM_BuildingBaseID, filterid, comleted : () =>
            {
                CubeView.RequestRefresh(true);
            });
        }

        /// <summary>
        /// Builds the callout shown for a tapped 3D element and adds it over the page grid.
        /// CubeView_Tapped then sizes and places it at the tap.
        /// </summary>
        private void CreateCallout3D()
        {
            Callout3D = new DrawingCallout
            {
                UsePhantomLabel = true,
                PrimaryButtonIcon = "ComposeFAB.png",
                PrimaryButtonText = L.T("Create"),
                PrimaryButtonCommand = new Command(Callout3D_PrimaryClicked),
                TitleCommand = new Command(Callout3D_InfoClicked),
                TitleIconCommand = new Command(Callout3D_InfoClicked)
            };

            Callout3D.Add(DrawingUtilities.CreatePeelButton(Callout3D_PeelClicked));
            Callout3D.Add(DrawingUtilities.CreateCutButton(Callout3D_CutClicked));

            // move callout down if navigationbar present
            if (NavigationPage.GetHasNavigationBar(this) && !ViewModel.ShowingFullScreen)
            {
                // The 20 unit shift keeps the callout below the navigation bar; in full screen no
                // bar covers it.
                Callout3D.FrameMargin.Top += 20;
            }

            // hide primary button until screenshots are taken
            Callout3D.ShowPrimaryButton = false;

            Callout3D.ItemSelected += Callout3D_AssetClicked;

            PageGrid.Children.Add(Callout3D, 0, 0);
        }

        /// <summary>
        /// Opens the asset report only when the tapped element matched a known asset; otherwise the
        /// tap on an item does nothing.
        /// </summary>
        private async void Callout3D_AssetClicked(object sender, DrawingCalloutItem drawingCalloutItem)
        {
            if (selectedAsset != null)
            {
                await Navigation.PushAsyncFixed(new AssetReportPage(selectedAsset.MasterID, selectedAsset.Name), true);
            }
        }

        /// <summary>
        /// Creates an asset or work order from the current 3D selection. Screenshot capture is
        /// started first, but the action sheet is shown without waiting for it; the capture
        /// callback closes the callout and marks the location as coming from BIM.
        /// </summary>
        private async void Callout3D_PrimaryClicked()
        {
            TakeScreenshots(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CloseCallout3D();
                    ViewModel.Selection.LocationType = LocationType.FromBIM;
                });
            });

            if (ViewModel.Selection != null)
            {
                // This branch is for a BIM element that is not yet linked to an asset; the asset
                // branch below is used otherwise.
                if (!string.IsNullOrEmpty(ViewModel.Selection?.ElementExternalID) && selectedAsset == null)
                {
                    var elementId = ViewModel.Selection.ElementID;

                    // get map position
                    var mapPos = selectedBimElement == null ? new Double2(double.NaN, double.NaN) : ViewModel.Selection.Mapping.To2D(new Double3(selectedBimElement.MapX, 0, selectedBimElement.MapY));

                    // get roommasterid from click position
                    var roomMasterId = TileView.SelectedRoomFromMapPosition(mapPos);
                    ViewModel.SelectedRoomMasterID = roomMasterId;

                    // get room
                    var room = RoomReportCache.Instance.GetRoom(roomMasterId ?? 0);

                    // no room found, so use world position converting from 3D to 2D
                    if (room == null && ViewModel.Selection.WorldPosition.HasValue)
                    {
                        mapPos = ViewModel.Selection.Mapping
                                .To2D(new Double3(ViewModel.Selection.WorldPosition.Value.X, 0, ViewModel.Selection.WorldPosition.Value.Z));

                        roomMasterId = TileView.SelectedRoomFromMapPosition(mapPos);
                        ViewModel.SelectedRoomMasterID = roomMasterId;
                        room = RoomReportCache.Instance.GetRoom(roomMasterId ?? 0);
                    }

                    // Options depend on the user's settings; with neither right granted the sheet
                    // shows only Cancel.
                    var options = new List<string>();
                    if (UserCache.Instance.Settings.AllowEditBuildingParts)
                        options.Add(L.T("Asset"));
                    if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
                        options.Add(L.T("Work order"));

                    // ask whether user wants to create asset or workorder
                    var confirm = await DisplayActionSheet(L.T("Select object type"),
                    L.T("Cancel"), null, options.ToArray());

                    // The sheet returns the chosen label, so it is compared against the same
                    // translated text used to build the options.
                    if (confirm == L.T("Asset"))
                    {
                        var newAsset = RpcUtilities.GetNewAsset();

                        // setup placement values
                        newAsset.RelatedBuildingMasterID = ViewModel.Selection.BuildingFM.MasterID;
                        newAsset.ExternalID = ViewModel.Selection.ElementExternalID;
                        newAsset.RelatedFloorMasterID = ViewModel.Selection.FloorMasterID;

                        // if 2D click was on a room, save room masterid
                        if (room != null)
                        {
                            newAsset.RelatedRoomMasterID = room.MasterID;
                        }

                        // save tap position lcoation
                        var tapPos = ViewModel.Selection.Mapping.To2D(CubeView.ClickPosition);
                        if (!double.IsNaN(tapPos.X) && !double.IsNaN(tapPos.Y))
                        {
                            newAsset.MapX = tapPos.X;
                            newAsset.MapY = tapPos.Y;
                        }

                        // save ids
                        newAsset.RelatedFloorMasterID = ViewModel.Selection.FloorFM.MasterID;
                        newAsset.RelatedDrawingMasterID = ViewModel.DrawingMasterID;

                        // set images
                        newAsset.PlacementImages = new PlacementImages();
                        // Missing click, camera or world vectors and a missing field of view are
                        // stored as 0 rather than left out.
                        newAsset.PlacementImages.Screenshot3D = new PlacementImage3D
                        {
                            CubeViewScreenshotBytes = ViewModel.Selection.CubeViewScreenshotBytes,
                            ClickDirectionX = ViewModel.Selection.ClickDirection?.X ?? 0,
                            ClickDirectionY = ViewModel.Selection.ClickDirection?.Y ?? 0,
                            ClickDirectionZ = ViewModel.Selection.ClickDirection?.Z ?? 0,
                            CameraDirectionX = ViewModel.Selection.CameraDirection?.X ?? 0,
                            CameraDirectionY = ViewModel.Selection.CameraDirection?.Y ?? 0,
                            CameraDirectionZ = ViewModel.Selection.CameraDirection?.Z ?? 0,
                            WorldPositionX = ViewModel.Selection.WorldPosition?.X ?? 0,
                            WorldPositionY = ViewModel.Selection.WorldPosition?.Y ?? 0,
                            WorldPositionZ = ViewModel.Selection.WorldPosition?.Z ?? 0,
                            YFov = ViewModel.Selection.FieldOfViewY ?? 0
                        };
                        newAsset.PlacementImages.Screenshot2DFar = new PlacementImage2D
                        {
                            TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes
                        };
                        // The near 2D image carries the click point so it can be marked; the far
                        // image holds only the picture.
                        newAsset.PlacementImages.Screenshot2DNear = new PlacementImage2D
                        {
                            TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes,
                            ClickX = newAsset.MapX,
                            ClickY = newAsset.MapY
                        };

                        var page = new AddAssetPage(newAsset);
                        await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
                    }
                    else if (confirm == L.T("Work order"))
                    {
                        // The work order placement names the building and BIM element; room fields
                        // are added only if a room was resolved above.
                        var placement = new PlacementResponse
                        {
                            BuildingMasterID = ViewModel.Selection.BuildingFM.MasterID,
                            BuildingName = ViewModel.Selection.BuildingFM.Name,
                            BIMElementName = selectedBimElement?.Name,
                            BIMElementID = elementId,
                        };
                        if (room != null)
                        {
                            placement.RoomName = room.RoomName;
                            placement.RoomMasterID = room.MasterID;
                        }

                        var wo = RpcUtilities.GetEmptyWorkOrder();


                        // save tap position lcoation
                        var tapPos = ViewModel.Selection.Mapping.To2D(CubeView.ClickPosition);
                        if (!double.IsNaN(tapPos.X) && !double.IsNaN(tapPos.Y))
                        {
                            wo.MapX = tapPos.X;
                            wo.MapY = tapPos.Y;
                        }

                        // save ids
                        wo.FloorMasterID = ViewModel.Selection.FloorFM.MasterID;
                        wo.DrawingMasterID = ViewModel.DrawingMasterID;

                        // set images
                        wo.PlacementImages = new PlacementImages();
                        wo.PlacementImages.Screenshot3D = new PlacementImage3D
                        {
                            CubeViewScreenshotBytes = ViewModel.Selection.CubeViewScreenshotBytes,
                            ClickDirectionX = ViewModel.Selection.ClickDirection?.X ?? 0,
                            ClickDirectionY = ViewModel.Selection.ClickDirection?.Y ?? 0,
                            ClickDirectionZ = ViewModel.Selection.ClickDirection?.Z ?? 0,
                            CameraDirectionX = ViewModel.Selection.CameraDirection?.X ?? 0,
                            CameraDirectionY = ViewModel.Selection.CameraDirection?.Y ?? 0,
                            CameraDirectionZ = ViewModel.Selection.CameraDirection?.Z ?? 0,
                            WorldPositionX = ViewModel.Selection.WorldPosition?.X ?? 0,
                            WorldPositionY = ViewModel.Selection.WorldPosition?.Y ?? 0,
                            WorldPositionZ = ViewModel.Selection.WorldPosition?.Z ?? 0,
                            YFov = ViewModel.Selection.FieldOfViewY ?? 0
                        };
                        wo.PlacementImages.Screenshot2DFar = new PlacementImage2D
                        {
                            TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes
                        };
                        wo.PlacementImages.Screenshot2DNear = new PlacementImage2D
                        {
                            TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes,
                            ClickX = wo.MapX,
                            ClickY = wo.MapY
                        };

                        var woViewModel =
                            new PreventiveMaintenance.ViewModels.EditWorkOrderViewModel(wo,
                                                                                        FM.PreventiveMaintenance.Caching.WorkOrderMobileAction.Post);
                        woViewModel.SetPlacement(placement);
                        woViewModel.WorkOrder.RelatedBIMElementName = selectedBimElement?.Name;
                        woViewModel.WorkOrder.RelatedBIMElementID = selectedBimElement?.RenderColor ?? 0;

                        var woPage = new PreventiveMaintenance.Views.EditWorkOrderPage(woViewModel);
                        await Navigation.PushModalAsync(new ExtendedNavigationPage(woPage));
                    }

                    // Returning here keeps the asset branch below from running after an element
                    // was handled.
                    return;
                }
            }

            // For a tapped asset only a work order can be made, and its placement is taken from
            // the asset's building, room and own IDs, not from the 3D click.
            if (selectedAsset != null) // just create a work order
            {
                // placement based on asset
                var options = new List<string>();

                if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
                    options.Add(L.T("Work order"));

                // ask whether user wants to create a workorder
                var confirm = await DisplayActionSheet(L.T("Select object type"),
                    L.T("Cancel"), null, options.ToArray());

                if (confirm == L.T("Work order"))
                {
                    var placement = new PlacementResponse
                    {
                        BuildingMasterID = selectedAsset.RelatedBuildingMasterID,
                        BuildingName = selectedAsset.BuildingName,
                        RoomMasterID = selectedAsset.RelatedRoomMasterID,
                        RoomName = selectedAsset.RoomName,
                        BuildingPartMasterID = selectedAsset.MasterID,
                        BuildingPartName = selectedAsset.Name
                    };

                    var wo = RpcUtilities.GetEmptyWorkOrder();
                    var woViewModel =
                        new PreventiveMaintenance.ViewModels.EditWorkOrderViewModel(wo,
                                                                                    FM.PreventiveMaintenance.Caching.WorkOrderMobileAction.Post);
                    woViewModel.SetPlacement(placement);

                    var woPage = new PreventiveMaintenance.Views.EditWorkOrderPage(woViewModel);
                    await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(woPage));
                }
            }
        }

        /// <summary>
        /// Opens the element details page for the selected BIM element, if any.
        /// </summary>
        private async void Callout3D_InfoClicked()
        {
            if (selectedBimElement != null)
            {
                await Navigation.PushAsyncFixed(new BIMElementPage(selectedBimElement), true);
            }
        }

        /// <summary>
        /// Adds the selected element to the peeling set, redraws and closes the callout.
        /// </summary>
        private void Callout3D_PeelClicked()
        {
            ViewModel.Selection.AddElementToPeeling();
            UpdateCubeView();
            CloseCallout3D();
        }

        /// <summary>
        /// Turns cutting on and cuts the model at the current selection.
        /// </summary>
        private void Callout3D_CutClicked()
        {
            ViewModel.IsCutting = true;
            CubeView.CutAtSelection(ViewModel.IsCutting);
            CloseCallout3D();
        }

        /// <summary>
        /// Sends the view model's current cutting flag to the view again, so clearing IsCutting
        /// removes the cut from the 3D view.
        /// </summary>
        private void ViewModel_RemoveCutGizmo(object sender, EventArgs e)
        {
            CubeView.CutAtSelection(ViewModel.IsCutting);
        }

        /// <summary>
        /// Removes and closes the callout and its spot on the main thread. The refresh flag is
        /// passed on to DeselectElement.
        /// </summary>
        private void CloseCallout3D(bool refresh = true)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Callout3D != null)
                {
                    PageGrid.Children.Remove(Callout3D);
                }

                Callout3D?.Close();
                Callout3D = null;

                // also close spot
                SetCalloutSpot(ref CalloutSpot3D, false, null);

                // While the page waits to open 3D on ready, the selected element, the filter mark
                // and the view selection are kept.
                if (ViewModel.Selection != null && !ViewModel.Open3DOnReady)
                {
                    ViewModel.Selection.ElementID = 0;
                }

                if (!ViewModel.Open3DOnReady)
                {
                    ElementFilter?.SetMarked(0);
                    CubeView?.DeselectElement(refresh);
                }
            });
        }

        /// <summary>
        /// Clears the previous images, asks both views for new ones and queues ready. The
        /// ScreenshotTaken handlers run the queue once the needed images exist.
        /// </summary>
        private void TakeScreenshots(Action ready)
        {
            ResetCurrentScreenshot();

            TileView.TakeScreenshot();

            // Without 3D showing only a 2D image is requested, and the 2D handler then does not
            // wait for a 3D one.
            if (CubeView != null && ViewModel.Showing3D)
            {
                CubeView.TakeScreenshot();
            }

            lock (screenShotQueue)
            {
                screenShotQueue.Enqueue(ready);
            }
        }

        /// <summary>
        /// Runs the queue when 3D is off or the 3D image already arrived. Example: with 3D on, if
        /// the 2D image comes first the queue waits, and the 3D handler drains it.
        /// </summary>
        private void TileView_ScreenshotTaken(object sender, byte[] screenshotBytes2D)
        {
            ViewModel.Selection.TileViewScreenshotBytes = screenshotBytes2D;
            lock (screenShotQueue)
            {
                if (!ViewModel.Showing3D || ViewModel.Selection.CubeViewScreenshotBytes != null)
                {
                    while (screenShotQueue.Count > 0)
                    {
                        // Queued actions run inside the lock on the thread that raised the event,
                        // which is why the action from Callout3D_PrimaryClicked posts its UI work
                        // to the main thread.
                        screenShotQueue.Dequeue().Invoke();
                    }
                }
            }
        }

        private void CubeView_ScreenshotTaken(object sender, byte[] screenshotBytes3D)
        {
            ViewModel.Selection.CubeViewScreenshotBytes = screenshotBytes3D;
            lock (screenShotQueue)
            {
                // The 3D handler waits only for the 2D image, because a 3D capture is requested
                // only when 3D is showing.
                if (ViewModel.Selection.TileViewScreenshotBytes != null)
                {
                    while (screenShotQueue.Count > 0)
                    {
                        screenShotQueue.Dequeue().Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Nulling both images makes the handlers' null checks wait for fresh captures instead of
        /// using old ones. The layout direction is saved with the selection for these screenshots.
        /// </summary>
        private void ResetCurrentScreenshot()
        {
            ViewModel.Selection.DrawingViewIsHorizontalLayout = IsHorizontalLayout;
            ViewModel.Selection.CubeViewScreenshotBytes = null;
            ViewModel.Selection.TileViewScreenshotBytes = null;
        }

        /// <summary>
        /// Creates the 3D view with the engine ready flag, hooks its tap, motion, selection, buffer
        /// and screenshot events, and binds its visibility to Show3DView.
        /// </summary>
        private void CreateCubeView()
        {
            CubeView = new ThreeDView(ViewModel.FreeEngineReady);
            CubeView.Tapped += CubeView_Tapped;
            CubeView.Rotated += CubeView_Rotated;
            CubeView.Moved += CubeView_Moved;

            CubeView.ElementSelected += CubeView_ElementSelected;
            CubeView.GPUBuffersDisposed += CubeView_GPUBuffersDisposed;
            CubeView.ScreenshotTaken += CubeView_ScreenshotTaken;

            CubeView.SetBinding(IsVisibleProperty, "Show3DView", BindingMode.OneWay);
        }

        /// <summary>
        /// A tap toggles the callout: with a callout open it closes it, otherwise a tap on a point
        /// opens a new one. Taps are ignored while 3D is hidden or waiting to open.
        /// </summary>
        private void CubeView_Tapped(object sender, Point? point)
        {
            if (ViewModel.Open3DOnReady)
            {
                return;
            }

            if (!ViewModel.Showing3D)
            {
                return;
            }

            if (Callout3D != null)
            {
                CloseCallout3D();
            }
            else if (point != null)
            {
                CreateCallout3D();

                // Tap points are relative to the 3D view, and the offsets convert them to MainGrid
                // coordinates. Example: grid 1200 by 800 with the view 800 by 800 gives offsets
                // 400 and 0, so a tap at (100, 200) places the callout at (500, 200).
                var gridHeightOffset = MainGrid.Height - CubeView.Height;
                var gridWidthOffset = MainGrid.Width - CubeView.Width;

                Callout3D.ComputeSize((int)MainGrid.Width, (int)MainGrid.Height, (int)(point.Value.X + gridWidthOffset), (int)(point.Value.Y + gridHeightOffset), true);
                SetCalloutSpot(ref CalloutSpot3D, true, point, gridWidthOffset, gridHeightOffset);
            }

            // Click and camera directions and the field of view are saved on every handled tap,
            // also when it only closed the callout. The placement images built at creation read
            // these values.
            ViewModel.Selection.ClickDirection = CubeView.ClickDirection;
            ViewModel.Selection.CameraDirection = CubeView.CameraDirection;
            ViewModel.Selection.FieldOfViewY = CubeView.FieldOfViewY;
        }
    }
}
