/*
 * Adds tap handling to placement tiles on a report page so that a tap opens the drawing page at
 * the recorded spot, either by map position or, for 3D placements, by model element. Opening a
 * drawing needs a BimSelection built from drawing info that is fetched asynchronously from WS.S
 * and stored as a factory keyed by drawing and floor. Each Append method starts that fetch when it
 * wires a tile. A tap that finds nothing stored only starts the fetch again and returns, so the
 * user has to tap again. One flag shared by both fetch overloads allows a single request at a
 * time.
 */
using System;
using System.Collections.Generic;
using Common.Extensions;
using Common.Utilities;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Service;
using FMApp.Common.ViewModels;
using FMApp.DependencyServices;
using Common.Models;
using FM.Common.Models;
using MR.Gestures;

namespace FMApp.Common.Views
{
    public class FMAppReportPage : FMReportPageBase
    {
        /// <summary>
        /// Values are factories, not ready selections, so an entry can defer to another key that is
        /// filled in later.
        /// </summary>
        readonly Dictionary<string, Func<BimSelection>> bimSelections = new Dictionary<string, Func<BimSelection>>();

        /// <summary>
        /// Drawing-specific and floor-default entries use separate keys: drawing 12 on floor 3
        /// gives "D12/3", and drawing 0 on floor 3 gives "F3".
        /// </summary>
        static string BimSelectionKey(int drawingMasterID, int floorMasterID) => drawingMasterID > 0 ? "D" + drawingMasterID + "/" + floorMasterID : "F" + floorMasterID;

        /// <summary>
        /// Null means nothing is stored yet, and callers take that as the cue to fetch. Otherwise
        /// the factory runs on every lookup, and a deferring factory can still return null.
        /// </summary>
        private BimSelection FindBimSelection(int drawingMasterID, int floorMasterID)
        {
            Func<BimSelection> create;
            return bimSelections.TryGetValue(BimSelectionKey(drawingMasterID, floorMasterID), out create) ? create() : null;
        }

        public FMAppReportPage(FMAppReportViewModel viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// A tile becomes tappable only with access plus a map position, drawing or floor. The
        /// prefetch at the end does not depend on that check.
        /// </summary>
        public override void AppendClickCommands(MR.Gestures.Grid grid, FMReportLocation2D placement)
        {
            if (placement.HasAccess)
            {
                if (!double.IsNaN(placement.MapPositionX) || placement.DrawingMasterID > 0 || placement.FloorMasterID > 0)
                {
                    grid.DownCommand = new ClickCommand(o => grid.Opacity = 0.6);
                    grid.UpCommand = new ClickCommand(o => grid.Opacity = 1.0);

                    grid.TappingCommand = new ClickCommand(o =>
                    {
                        if (placement.BuildingMasterID > 0)
                        {
                            var bimSelection = FindBimSelection(placement.DrawingMasterID, placement.FloorMasterID);
                            // Not loaded yet, so start the matching fetch and drop this tap. That
                            // is the drawing request when a drawing is set, otherwise the floor's
                            // default drawing.
                            if (bimSelection == null)
                            {
                                if (placement.DrawingMasterID > 0)
                                {
                                    GetBimSelection(placement.DrawingMasterID, placement.BuildingMasterID, placement.FloorMasterID);

                                    return;
                                }
                                else
                                {
                                    GetBimSelection(placement.BuildingMasterID, placement.FloorMasterID);

                                    return;
                                }
                            }

                            // A NaN X means the placement has no single map point, so the user
                            // sees an alert instead of navigating.
                            if (double.IsNaN(placement.MapPositionX))
                            {
                                DisplayAlert(L.T("Currently not supported"), L.T("Placement on multiple rooms is currently not supported in the app."), L.T("OK"));

                                return;
                            }

                            bimSelection.MapPosition = new Double2(placement.MapPositionX, placement.MapPositionY);
                            bimSelection.BuildingMasterID = placement.BuildingMasterID;
                            bimSelection.FloorMasterID = placement.FloorMasterID;

                            // GetDrawingPage may return null, and then the tap does nothing more.
                            var drawingPage = ViewModel.GetDrawingPage(bimSelection, Mode.Placement);
                            if (drawingPage != null)
                            {
                                Navigation.PushAsyncFixed(drawingPage);
                            }
                        }
                        else
                        {
                            // With no building, the tap opens the generic location picker with
                            // this tile's map position.
                            var selectLocationPage = new FM.Common.Views.SelectLocationPage(new FM.Common.Models.SelectLocationPageSettings(FM.Common.ViewModels.SelectLocationType.Location, FM.Common.Caching.LocationContext.None), 0, new Double2(placement.MapPositionX, placement.MapPositionY), false, true);

                            Navigation.PushAsyncFixed(selectLocationPage);
                        }
                    });
                }
            }

            // Prefetch while wiring, so that the first tap usually finds the selection ready.
            if (placement.DrawingMasterID > 0 && placement.FloorMasterID > 0 && placement.HasAccess)
            {
                GetBimSelection(placement.DrawingMasterID, placement.BuildingMasterID, placement.FloorMasterID);
            }
            else if (placement.FloorMasterID > 0 && placement.HasAccess)
            {
                GetBimSelection(placement.BuildingMasterID, placement.FloorMasterID);
            }
        }

        /// <summary>
        /// Set from dispatch until either callback runs. While it is set, both GetBimSelection
        /// overloads return at once, so further calls are dropped, not queued.
        /// </summary>
        private bool getBimSelectionCalled;
        /// <summary>
        /// An active drawing is stored under its own key. For an inactive drawing, the key gets a
        /// factory that defers to the floor key, and the floor default is fetched next. For
        /// example, inactive drawing 12 on floor 3 then resolves through "F3".
        /// </summary>
        private void GetBimSelection(int drawingMasterID, int buildingMasterID, int floorMasterID)
        {
            if (getBimSelectionCalled)
            {
                return;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                 getBimSelectionCalled = true;

                try
                {
                    // On failure, only the flag is released and nothing is stored, so a later tap
                    // can retry.
                    WS.S.BeginGetDrawingInfo(drawingMasterID, (e, x) =>
                    {
                        getBimSelectionCalled = false;
                    },
                        (drawingInfo) =>
                    {
                        // Released before the inactive branch below calls the floor overload,
                        // which would otherwise return at once.
                        getBimSelectionCalled = false;

                        var building = BuildingCache.Instance.GetBuilding(buildingMasterID);
                        var floor = FloorCache.Instance.GetFloor(floorMasterID);

                        if (drawingInfo.Status == DrawingStatusEnum.Active)
                        {
                            bimSelections[BimSelectionKey(drawingMasterID, floorMasterID)] = () => BimSelection.From(building, floor, drawingInfo);
                        }
                        else
                        {
                            // Evaluated at lookup time. It yields null until the floor fetch below
                            // stores an active default.
                            bimSelections[BimSelectionKey(drawingMasterID, floorMasterID)] = () => FindBimSelection(0, floorMasterID);
                            GetBimSelection(buildingMasterID, floorMasterID);
                        }
                    });
                }
                catch { }
            });

        }

        /// <summary>
        /// Only an active default drawing is stored under the "F" key. An inactive one leaves the
        /// key empty, so every tap on such a tile fetches again.
        /// </summary>
        private void GetBimSelection(int buildingMasterID, int floorMasterID)
        {
            if (getBimSelectionCalled)
            {
                return;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                getBimSelectionCalled = true;

                try
                {
                    WS.S.BeginGetDefaultDrawingInfoForFloor(floorMasterID, (e, x) =>
                    {
                        getBimSelectionCalled = false;
                    },
                    (drawingInfo) =>
                    {
                        getBimSelectionCalled = false;

                        var building = BuildingCache.Instance.GetBuilding(buildingMasterID);
                        var floor = FloorCache.Instance.GetFloor(floorMasterID);

                        if (drawingInfo.Status == DrawingStatusEnum.Active)
                        {
                            bimSelections[BimSelectionKey(0, floorMasterID)] = () => BimSelection.From(building, floor, drawingInfo);
                        }
                    });
                }
                catch { }
            });
        }

        /// <summary>
        /// Follows the same flow as AppendClickCommands, but every accessible tile is tappable and
        /// the building ID is not checked.
        /// </summary>
        public override void Append3DClickCommands(MR.Gestures.Grid grid, FMReportPlacement2D3D placement)
        {
            if (placement.HasAccess)
            {
                grid.DownCommand = new ClickCommand(o => grid.Opacity = 0.6);
                grid.UpCommand = new ClickCommand(o => grid.Opacity = 1.0);

                grid.TappingCommand = new ClickCommand(o =>
                {
                    var bimSelection = FindBimSelection(placement.DrawingMasterID, placement.FloorMasterID);
                    if (bimSelection == null)
                    {
                        if (placement.DrawingMasterID > 0)
                        {
                            GetBimSelection(placement.DrawingMasterID, placement.BuildingMasterID, placement.FloorMasterID);
                        }
                        else
                        {
                            GetBimSelection(placement.BuildingMasterID, placement.FloorMasterID);
                        }

                        return;
                    }

                    // Copies the element ID and the 3D hit point, click direction and camera
                    // direction into the selection along with the map position.
                    bimSelection.LocationType = LocationType.Element;
                    bimSelection.WorldPosition = new Double3(placement.WorldPositionX, placement.WorldPositionY, placement.WorldPositionZ);
                    bimSelection.ClickDirection = new Double3(placement.ClickDirectionX, placement.ClickDirectionY, placement.ClickDirectionZ);
                    bimSelection.CameraDirection = new Double3(placement.CameraDirectionX, placement.CameraDirectionY, placement.CameraDirectionZ);
                    bimSelection.MapPosition = new Double2(placement.MapPositionX, placement.MapPositionY);
                    bimSelection.ElementID = placement.ElementID;

                    var drawingPage = ViewModel.GetDrawingPage(bimSelection, Mode.Placement);
                    if (drawingPage != null)
                    {
                        Navigation.PushAsyncFixed(drawingPage);
                    }
                });
            }

            if (placement.DrawingMasterID > 0 && placement.FloorMasterID > 0 && placement.HasAccess)
            {
                GetBimSelection(placement.DrawingMasterID, placement.BuildingMasterID, placement.FloorMasterID);
            }
            else if (placement.FloorMasterID > 0 && placement.HasAccess)
            {
                GetBimSelection(placement.BuildingMasterID, placement.FloorMasterID);
            }
        }
    }
}
