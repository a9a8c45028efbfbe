/*
 * Extends the shared AR page so that an element picked in the AR view can open its linked asset,
 * open its BIM properties, or start a new asset or work order. GetElementName receives the picked
 * element ID and first looks up a local name. It then asks the server by unique ID and, on the
 * main thread, fills the callout and remembers the BIM element and any linked asset. The callout
 * buttons act on that remembered state and on the shared ViewModel.Selection. CreateRegistration
 * takes a screenshot, records camera and pick positions, resolves a room through the tile view
 * passed to the constructor, and offers choices based on user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BIMProxy;
using Common.BimEngine.Loader;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using FM.Common.Caching;
using FM.Controls;
using FM.PreventiveMaintenance.Caching;
using FM.Rooms.Caching;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.DependencyServices;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using Xamarin.Forms;
using RoomMobile = FM.Service.RoomMobile;

namespace FMApp.Common.Views
{
	public class ARPage : global::Common.Views.ARPageBase
	{
		/// <summary>
		/// Resolves map positions to room master IDs while a registration is being created.
		/// </summary>
		private RoomDrawingTileMapView TileView;
		/// <summary>
		/// Room master ID found by the last registration; it stays null when no room lies under the
		/// position.
		/// </summary>
		private int? SelectedRoomMasterID;

		public ARPage(RoomDrawingTileMapView tileView, BimSelection selection, LoadedModelData freeModelData,
			int viewFilterID) : base(selection, freeModelData, viewFilterID)
		{
			TileView = tileView;
		}

		protected override void CreateCallout3D()
		{
			// Create starts CreateRegistration, info opens the BIM element page, and the asset
			// button opens the asset report.
			Callout3D = new Drawer
			{
				PrimaryButtonCommand = new Command(CreateRegistration),
				PeelButtonCommand = new Command(Peel),
				InfoButtonCommand = new Command(OpenBIMElement),
				AssetButtonCommand = new Command(OpenAsset),
				PrimaryButtonEnabled = true
			};
			Callout3D.PrimaryButtonTitle = L.T("Create");
			Callout3D.AssetButtonImage = "assetBtn.png";
			Callout3D.IsVisible = false;
			MainGrid.Children.Add(Callout3D, 0, 0);
			MainGrid.RaiseChild(Callout3D);
			// The large offset keeps the drawer far below the visible area until it is shown.
			Callout3D.TranslationY = 100000;
			// Bottom padding follows the device's bottom safe-area inset so the buttons stay above
			// it.
			Callout3D.BottomPadding = DependencyServiceFactory.AppUtils.GetSafeAreaInset(false).Bottom;

			// On tablets the drawer is centred at 80% of the shorter screen side; for example, 768
			// by 1024 gives a width of 614.4.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				var size = DependencyService.Get<IAppUtils>().GetDeviceDimensions();
				Callout3D.HorizontalOptions = LayoutOptions.Center;
				Callout3D.WidthRequest = 0.8 * Math.Min(size.Width, size.Height);
			}
		}

		/// <summary>
		/// Does nothing unless the server reply in GetElementName returned an asset linked to the
		/// picked element.
		/// </summary>
		private void OpenAsset()
		{
			if (_selectedAsset != null)
				Navigation.PushAsyncFixed(new AssetReportPage(_selectedAsset.MasterID, _selectedAsset.Name));
		}

		private void OpenBIMElement()
		{
			if (_selectedBimElement != null) Navigation.PushAsyncFixed(new BIMElementPage(_selectedBimElement));
		}

		/// <summary>
		/// Both fields are set on the main thread by the server reply in GetElementName and read by
		/// the callout buttons and CreateRegistration.
		/// </summary>
		AssetMobile _selectedAsset;
		BIMElement _selectedBimElement;

		/// <summary>
		/// Creates a work order or asset
		/// </summary>
		public override void CreateRegistration()
		{
			// The screenshot is stored first; the remaining work touches UI and navigation, so it
			// is posted to the main thread.
			TakeScreenshot(screenshot =>
			{
				ViewModel.Selection.CubeViewScreenshotBytes = screenshot;
				Device.BeginInvokeOnMainThread(async () =>
				{
					CloseCallout3D(true);

					ViewModel.Selection.LocationType = LocationType.ServerDefined;

					// The AR eye position is shifted by the model's render offset, which puts it
					// in the same coordinates as the target set from the pick position.
					ViewModel.Selection.WorldPosition = arCam.EyePos + ViewModel.FreeModelData.RenderOffset;
					ViewModel.Selection.CameraDirection = arCam.GetViewDirection();

					ViewModel.Selection.MapPosition = ViewModel.Selection.Mapping.To2D(ViewModel.Selection.WorldPosition.Value);
					ViewModel.Selection.TargetPosition = pickInfo.Position.ToDouble3() + ViewModel.FreeModelData.RenderOffset;
					ViewModel.Selection.TwinBIM = true;

					// The AR session is paused before any page is pushed over it.
					AR?.OnPause();

					// An element with an external ID and no linked asset can get a new asset or a
					// work order; an element with a linked asset can only get a work order.
					if (ViewModel.Selection != null && !string.IsNullOrEmpty(ViewModel.Selection.ElementExternalID) && _selectedAsset == null)
					{
						// The room is first looked up from the element's stored map point, with
						// MapX and MapY used as x and z at height zero. Without an element the
						// position is NaN on both axes.
						Double2 mapPos = _selectedBimElement == null ? new Double2(double.NaN, double.NaN) : ViewModel.Selection.Mapping.To2D(new Double3(_selectedBimElement.MapX, 0, _selectedBimElement.MapY));
						var roomId = TileView.SelectedRoomFromMapPosition(mapPos);
						SelectedRoomMasterID = roomId;
						var room = RoomReportCache.Instance.GetRoom(roomId.GetValueOrDefault());
						// If no cached room matches, the camera's world position, flattened to
						// height zero, is tried instead.
						if (room == null && ViewModel.Selection.WorldPosition.HasValue)
						{
							mapPos = ViewModel.Selection.Mapping.To2D(new Double3(ViewModel.Selection.WorldPosition.Value.X, 0, ViewModel.Selection.WorldPosition.Value.Z));
							roomId = TileView.SelectedRoomFromMapPosition(mapPos);
							SelectedRoomMasterID = roomId;
							room = RoomReportCache.Instance.GetRoom(roomId.GetValueOrDefault());
						}

						// Choices depend on the user's edit permissions; if both are off, the
						// sheet shows only Cancel.
						var objectTypeList = new List<string>();
						if (UserCache.Instance.Settings.AllowEditBuildingParts)
							objectTypeList.Add(L.T("Asset"));
						if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
							objectTypeList.Add(L.T("Work order"));

						var result = await DisplayActionSheet(L.T("Select object type"), L.T("Cancel"), null, objectTypeList.ToArray());
						// The result is compared with the same translated labels used to build the
						// list, so both must use identical keys.
						if (result == L.T("Asset"))
						{
							var asset = RpcUtilities.GetNewAsset();
							asset.RelatedBuildingMasterID = ViewModel.Selection.BuildingFM.MasterID;
							asset.ExternalID = ViewModel.Selection.ElementExternalID;
							asset.RelatedFloorMasterID = ViewModel.Selection.FloorFM.MasterID;
							if (room != null)
								asset.RelatedRoomMasterID = room.MasterID;

							// Map coordinates are copied only when both are numbers; a NaN
							// position leaves the new asset's own values.
							if (!double.IsNaN(mapPos.X) && !double.IsNaN(mapPos.Y))
							{
								asset.MapX = mapPos.X;
								asset.MapY = mapPos.Y;
							}

							var addAssetPage = new AddAssetPage(asset);
							await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addAssetPage));
						}
						else if (result == L.T("Work order"))
						{
							// The placement carries the building, the element and, if one was
							// found, the room to the work-order form.
							var placement = new PlacementResponse
							{
								BuildingMasterID = ViewModel.Selection.BuildingFM.MasterID,
								BuildingName = ViewModel.Selection.BuildingFM.Name,
								BIMElementName = _selectedBimElement?.Name,
								BIMElementID = ViewModel.Selection.ElementID,
							};
							if (room != null)
							{
								placement.RoomName = room.RoomName;
								placement.RoomMasterID = room.MasterID;
							}

							var wo = RpcUtilities.GetEmptyWorkOrder();
							ViewModel.Selection.Mapping.To2D(ViewModel.Selection.WorldPosition.Value);
							// The work order's map point comes from the picked position in model
							// coordinates, not from the camera position.
							var clickMapPos = ViewModel.Selection.Mapping.To2D(pickInfo.Position.ToDouble3() + ViewModel.FreeModelData.RenderOffset);
							if (!double.IsNaN(clickMapPos.X) && !double.IsNaN(clickMapPos.Y))
							{
								wo.MapX = clickMapPos.X;
								wo.MapY = clickMapPos.Y;
							}

							wo.FloorMasterID = ViewModel.Selection.FloorFM.MasterID;
							wo.DrawingMasterID = ViewModel.Selection.DrawingInfo.DrawingMasterID;
							wo.PlacementImages = new PlacementImages();
							// The pick position is stored without the render offset as the click
							// direction, together with camera direction, world position and
							// vertical field of view.
							wo.PlacementImages.Screenshot3D = new PlacementImage3D
							{
								CubeViewScreenshotBytes = ViewModel.Selection.CubeViewScreenshotBytes,
								ClickDirectionX = pickInfo.Position.X,
								ClickDirectionY = pickInfo.Position.Y,
								ClickDirectionZ = pickInfo.Position.Z,
								CameraDirectionX = ViewModel.Selection.CameraDirection.Value.X,
								CameraDirectionY = ViewModel.Selection.CameraDirection.Value.Y,
								CameraDirectionZ = ViewModel.Selection.CameraDirection.Value.Z,
								WorldPositionX = ViewModel.Selection.WorldPosition.Value.X,
								WorldPositionY = ViewModel.Selection.WorldPosition.Value.Y,
								WorldPositionZ = ViewModel.Selection.WorldPosition.Value.Z,
								YFov = arCam.FieldOfViewY
							};
							wo.PlacementImages.Screenshot2DFar = new PlacementImage2D
							{ TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes };
							// The near image takes its click point from wo.MapX and wo.MapY, which
							// keep the empty work order's values when the click position was NaN.
							wo.PlacementImages.Screenshot2DNear = new PlacementImage2D
							{ TileViewScreenshotBytes = ViewModel.Selection.TileViewScreenshotBytes, ClickX = wo.MapX, ClickY = wo.MapY };
							var vm = new EditWorkOrderViewModel(wo, WorkOrderMobileAction.Add);
							vm.SetPlacement(placement);

							vm.WorkOrder.RelatedBIMElementName = _selectedBimElement?.Name;
							// The element's RenderColor is used as the related BIM element ID, or
							// 0 when no element is selected.
							vm.WorkOrder.RelatedBIMElementID = _selectedBimElement?.RenderColor ?? 0;
							var editWorkOrderPage = new EditWorkOrderPage(vm);

							await Navigation.PushModalAsync(new ExtendedNavigationPage(editWorkOrderPage));
						}
					}
					else if (_selectedAsset != null)
					{
						var objectTypeList = new List<string>();
						if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
							objectTypeList.Add(L.T("Work order"));

						var result = await DisplayActionSheet(L.T("Select object type"), L.T("Cancel"), null, objectTypeList.ToArray());
						if (result == L.T("Work order"))
						{
							// For a linked asset, the placement comes from the asset's own
							// building and room, with the asset as the building part; no map point
							// or screenshots are attached.
							var placement = new PlacementResponse()
							{
								BuildingMasterID = _selectedAsset.RelatedBuildingMasterID, BuildingName = _selectedAsset.BuildingName,
								RoomMasterID = _selectedAsset.RelatedRoomMasterID, RoomName = _selectedAsset.RoomName,
								BuildingPartMasterID = _selectedAsset.MasterID, BuildingPartName = _selectedAsset.Name
							};

							var vm = new EditWorkOrderViewModel(RpcUtilities.GetEmptyWorkOrder(), WorkOrderMobileAction.Add);
							vm.SetPlacement(placement);
							var editWorkOrderPage = new EditWorkOrderPage(vm);

							await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(editWorkOrderPage));
						}
					}
				});
			});
		}

		/// <summary>
		/// Clears the selection's ID, name and external ID, then returns the local name or an empty
		/// string at once. The server reply arrives later and updates the selection and the
		/// callout.
		/// </summary>
		protected override string GetElementName(int elementID)
		{
			ViewModel.Selection.ElementID = elementID;
			ViewModel.Selection.ElementName = null;
			ViewModel.Selection.ElementExternalID = null;
			if (ViewModel.FreeModelData?.ElementsDirName != null)
			{
				var (name, uid) = LuceneElementBase.GetBimElementName(
					ViewModel.FreeModelData.ElementsDirName,
					elementID, DaluxUtil.ReportError);
				// Name and unique ID are stored only when both were found.
				if (name != null && uid != null)
				{
					ViewModel.Selection.ElementName = name;
					ViewModel.Selection.ElementUniqueID = uid;
				}

				// The check is keyed by the building's BIM base ID and the element's unique ID;
				// the error callback is empty, so a failed check leaves the callout unchanged.
				WS.S.BeginCheckBIMUniqueID(ViewModel.Selection.BuildingFM.BIM_BuildingBaseID, uid, (e, x) =>
				{
				}, r =>
				{
					ViewModel.Selection.ElementExternalID = r.UniqueID;
					// When the reply has no element, the name falls back to "BIM element".
					ViewModel.Selection.ElementName = r.BIMElement?.Name ?? "BIM element";
					Device.BeginInvokeOnMainThread(() =>
					{
						// The remembered asset is cleared on every reply, so an asset from an
						// earlier pick is not kept.
						_selectedAsset = null;
						Callout3D.AssetButtonVisible = false;
						if (Callout3D == null) return;
						if (r.AssetReport?.Asset != null)
						{
							_selectedAsset = r.AssetReport.Asset;
							Callout3D.AssetButtonVisible = true;
							Callout3D.AssetButtonEnabled = true;
						}

						_selectedBimElement = r.BIMElement;

						Callout3D.Title = r.BIMElement?.Name;
						Callout3D.ShowBusyTitle = false;
						Callout3D.PrimaryButtonEnabled = true;
						ViewModel.Selection.TargetPosition = pickInfo.Position.ToDouble3();
					});
				});
			}

			return ViewModel.Selection?.ElementName ?? "";
		}

		/// <summary>
		/// Loads the BIM building by its base ID, then that building's levels; any exception
		/// returns null.
		/// </summary>
		protected override async Task<List<ViewLevel>> GetBimLevels()
		{
			try
			{
				var building = await WS.Bim.BuildingGetByBaseIDAsync(ViewModel.Selection.BuildingFM.BIM_BuildingBaseID, true);
				return await WS.Bim.LevelGetForBuildingAsync(building.ID, false);
			}
			catch (Exception e)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a one-item list holding the room response for the whole building, or null on any
		/// exception.
		/// </summary>
		protected override async Task<List<ResponseRoom>> GetBimRooms()
		{
			try
			{
				var result = new List<ResponseRoom>();

				var building = await WS.Bim.BuildingGetByBaseIDAsync(ViewModel.Selection.BuildingFM.BIM_BuildingBaseID, true);
				var room = await WS.Bim.RoomGetForBuildingAsync(building.ID, "", "");

				result.Add(room);
				return result;
			}
			catch (Exception e)
			{
				return null;
			}
		}

		/// <summary>
		/// Tells the user that AR cannot be used for a building without rooms.
		/// </summary>
		protected override void ReportErrorOnBuilding()
		{
			DisplayAlert(L.T("AR not supported"), L.T("AR is not supported for buildings without rooms."), L.T("OK"));
		}

		protected override void UpdateElementProperties()
		{
		}
	}
}
