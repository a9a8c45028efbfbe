/*
 * Shows a popup of choices for starting a new registration at a point on a floor drawing or at a
 * 3D asset. One of the two constructors stores the context: floor, building, drawing, room, map
 * position or a ready-made placement. It then fills MyFormView with entries whose Clicked handlers
 * run later. Each handler builds a new record from the stored context, opens its editor as a modal
 * inside an ExtendedNavigationPage and then closes the popup. A room ID or map position that is
 * not given keeps its default of 0, and the handlers treat 0 as "not set".
 */
using System.Collections.Generic;
using Common.Controls.Form;
using Common.Extensions;
using CalbedexUtil = Common.Utilities.CalbedexUtil;
using RalsaRo.Geometry2D;
using FMApp.Assets.ViewModels;
using FMApp.Assets.Views;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Service;
using Common.Controls;
using FM.Rooms.Caching;
using Common.Utilities;
using FM.Common.Caching;

namespace FMApp.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectRegistrationTypePopupPage : PopupPage
    {
        public Page ParentPage;

        public int FloorMasterID;
        public int BuildingMasterID;
        public int RoomMasterID;
        public int AssetMasterID;
        public int DrawingMasterID;
        public Double2 MapPos;
        public PlacementResponse Placement;

        /// <summary>
        /// Builds the floor-drawing popup. A null roomMasterID or mapPos leaves the field at its
        /// default of 0.
        /// </summary>
        public SelectRegistrationTypePopupPage(int floorMasterID, int buildingMasterID, int drawingMasterID, int? roomMasterID, Double2? mapPos, Page parentPage)
        {
            FloorMasterID = floorMasterID;
            BuildingMasterID = buildingMasterID;
            DrawingMasterID = drawingMasterID;
            if (roomMasterID != null)
            {
                RoomMasterID = (int)roomMasterID;
            }
            if (mapPos != null)
            {
                MapPos = (Double2)mapPos;
            }
            this.ParentPage = parentPage;

            InitializeComponent();

            // The list is filled in a later main-thread callback, after the constructor has
            // returned, rather than inline.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetListItems();
            });
        }

        /// <summary>
        /// Builds the 3D popup. Placement is copied from the asset, with the asset itself as the
        /// building part. The floor, drawing and room ID fields are not set here, so they stay 0.
        /// </summary>
        public SelectRegistrationTypePopupPage(AssetMobile asset, Double2 mapPos, Page parentPage)
        {
            Placement = new FM.Service.PlacementResponse
            {
                BuildingMasterID = asset.RelatedBuildingMasterID,
                BuildingName = asset.BuildingName,
                RoomMasterID = asset.RelatedRoomMasterID,
                RoomName = asset.RoomName,
                BuildingPartMasterID = asset.MasterID,
                BuildingPartName = asset.Name
            };
            this.MapPos = mapPos;
            this.ParentPage = parentPage;

            InitializeComponent();

            Set3DListItems();
        }

        private void Set3DListItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.MyFormView.Items = Get3DListItems();
            });
        }

        /// <summary>
        /// The 3D list holds one section with one entry, which opens the work order editor.
        /// </summary>
        private List<FormSection> Get3DListItems()
        {
            List<FormSection> items = new List<FormSection>();

            items.Add(new FormSection
            {
                Title = "",
                Children = new List<FormEntry>
                            {
                                new NavigateFormEntry("Opgave", "") { CellAccessory = AccessoryType.DisclosureIndicator, Clicked = AddWorkOrder}
                        }
            });

            return items;
        }

        private void SetListItems()
        {
            this.MyFormView.Items = GetListItems();
        }

        /// <summary>
        /// Which entries appear depends on the user's settings. If neither permission is granted,
        /// the list holds one section with no entries.
        /// </summary>
        private List<FormSection> GetListItems()
        {
            List<FormEntry> formEntries = new List<FormEntry>();
            if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
            {
                formEntries.Add(new NavigateFormEntry("Work order".T(), "") { CellAccessory = AccessoryType.DisclosureIndicator, Clicked = AddWorkOrder });
            }
            if (UserCache.Instance.Settings.AllowEditBuildingParts)
            {
                formEntries.Add(new NavigateFormEntry("Asset".T(), "") { CellAccessory = AccessoryType.DisclosureIndicator, Clicked = AddAsset });
                formEntries.Add(new NavigateFormEntry("Image registration".T(), "") { CellAccessory = AccessoryType.DisclosureIndicator, Clicked = AddImageRegistration });
            }
			
            return new List<FormSection>() {
                new FormSection {
                    Title = "",
                    Children = new List<FormEntry>(formEntries)
                }
            };
        }

        /// <summary>
        /// Builds the placement from the building cache. It looks up the room name only when
        /// RoomMasterID is above 0, so a room ID of 0 leaves RoomName unset.
        /// </summary>
        private PlacementResponse GetPlacementResponse()
        {
            PlacementResponse result = new PlacementResponse();
            result.BuildingName = BuildingCache.Instance.GetBuilding(BuildingMasterID).Name;
            result.BuildingMasterID = BuildingMasterID;
            if (RoomMasterID > 0)
            {
                result.RoomName = FM.Rooms.Caching.RoomReportCache.Instance.GetRoom(RoomMasterID).Name;
            }
            result.RoomMasterID = RoomMasterID;
            return result;
        }

		/// <summary>
		/// The user has tapped the add workorder button and wants to add a new workorder.
		/// </summary>
		private void AddWorkOrder()
		{
			WorkOrderMobile newWorkOrder = RpcUtilities.GetEmptyWorkOrder();
			// Coordinates are copied only when both X and Y are nonzero. A point with X or Y equal
			// to 0 is treated as no position.
			if (MapPos.X != 0 && MapPos.Y != 0)
			{
				// Scales the drawing position and negates Y. For example, MapPos (2500, 1200)
				// becomes MapX 2.5 and MapY -1.2.
				newWorkOrder.MapX = MapPos.X / 1000.0;
				newWorkOrder.MapY = (MapPos.Y * -1) / 1000.0;
			}
            newWorkOrder.FloorMasterID = FloorMasterID;
            newWorkOrder.DrawingMasterID = DrawingMasterID;

			EditWorkOrderViewModel vm = new EditWorkOrderViewModel(newWorkOrder, FM.PreventiveMaintenance.Caching.WorkOrderMobileAction.Add, null);
            // A placement given by the 3D constructor takes precedence. Otherwise it is built from
            // the cached building and room.
            vm.SetPlacement(Placement ?? GetPlacementResponse());
			EditWorkOrderPage itemEditPage = new EditWorkOrderPage(vm);
			// The editor is pushed first and the popup is closed afterwards.
			Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(itemEditPage));
            Navigation.PopPopupAsyncFixed();
		}

		private void AddAsset()
		{
            // Unlike the work order, the asset keeps MapPos unscaled and with its Y sign
            // unchanged.
            AssetMobile newAsset = RpcUtilities.GetNewAsset();
            newAsset.RelatedBuildingMasterID = BuildingMasterID;
            newAsset.RelatedFloorMasterID = FloorMasterID;
            // A room ID of 0 means no room, so RelatedRoomMasterID keeps the value it got from
            // GetNewAsset.
            if (RoomMasterID > 0)
            {
                newAsset.RelatedRoomMasterID = RoomMasterID;
            }
            if (MapPos.X != 0 && MapPos.Y != 0)
            {
                newAsset.MapX = MapPos.X;
                newAsset.MapY = MapPos.Y;
            }

            AddAssetPage itemEditPage = new AddAssetPage(newAsset, true, null, null);
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(itemEditPage));
            Navigation.PopPopupAsyncFixed();
        }

        private void AddImageRegistration()
        {
            // The view model gets MapPos as it is, including (0, 0) when no position was given.
            AddImageRegistrationViewModel vm = new AddImageRegistrationViewModel(FloorMasterID, BuildingMasterID, RoomMasterID, MapPos);
            AddImageRegistrationPage itemEditPage = new AddImageRegistrationPage(vm);
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(itemEditPage));
            Navigation.PopPopupAsyncFixed();
        }

        private void NotImplemented()
        {
            DisplayAlert("Ikke implementeret", "Denne funktion er ikke implementeret endnu.", "OK");
        }
    }
}
