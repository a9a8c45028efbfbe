/*
 * Handles the floating 2D drawing callout: it builds the callout, creates work orders, tickets,
 * assets and image registrations at the selected map spot, and opens reports for items picked in
 * it. The create flow first stores the floor, building, drawing, room and map position of the
 * current selection in page fields, and the Add* methods then build their new objects from those
 * fields. Each create page and each outbox reports back through one-shot event handlers that call
 * UpdateRegistrations, which reloads the sign positions. The file also builds the filter summary
 * text, filters the signs drawn on the tile view, places spot images, and handles 3D open/close
 * and orientation changes, each of which can close the callout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Controls;
using FM.Service;
using FMApp.Common.Helpers;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using L = Common.Utilities.L;
using Xamarin.Forms;
using WorkOrderUtilities = FM.PreventiveMaintenance.Utilities.WorkOrderUtilities;
using WorkOrderDueFilterEnum = FM.PreventiveMaintenance.Utilities.WorkOrderDueFilterEnum;

using WorkOrderAction = FM.PreventiveMaintenance.Caching.WorkOrderAction;
using TicketAction = FM.PreventiveMaintenance.Caching.TicketAction;
using AssetAction = FM.Assets.Caching.AssetAction;
using FMApp.Assets.Views;
using FM.Assets.Caching;
using Common.Controls;
using FMApp.Assets.ViewModels;
using ViewReport = FM.Service.ViewReport;
using Common.Caching.Synchronization;
using Common.Extensions;
using Image = Xamarin.Forms.Image;
using FM.Rooms.Caching;
using FM.PreventiveMaintenance.Caching;
using Common.Caching;
using Common.Resources;
using BimSelection = FMApp.DependencyServices.BimSelection;
using Common.Models;
using Lot = FM.Common.Caching.Lot;

namespace FMApp.Common.Views
{
    public partial class DrawingPage : ExtendedContentPage
    {
        /// <summary>
        /// Builds a fresh callout and adds it to grid cell 0,0. When the user has NoCreationAccess,
        /// the primary button is hidden and its icon, text and command are all cleared. The title
        /// and its icon both open the room report.
        /// </summary>
        void CreateCallout2D()
        {
            Callout2D = new DrawingCallout
            {
                UsePhantomLabel = false,
                ShowPrimaryButton = !UserCache.Instance.Settings.NoCreationAccess,
                PrimaryButtonIcon = UserCache.Instance.Settings.NoCreationAccess ? "" : "ComposeFAB.png",
                PrimaryButtonText = UserCache.Instance.Settings.NoCreationAccess ? "" : L.T("Create"),
                PrimaryButtonCommand = UserCache.Instance.Settings.NoCreationAccess ? null : new Command(Callout2D_PrimaryClicked),
                TitleCommand = new Command(Callout2D_InfoClicked),
                TitleIconCommand = new Command(Callout2D_InfoClicked),
            };

            // The 3D button is added only when the view model asks for it, and it calls the view
            // model's own open handler.
            if (ViewModel.Show3DButtonPopover)
            {
                Callout2D.Add(DrawingUtilities.Create3DButton(ViewModel.Open3DHandler));
            }

            Callout2D.ItemSelected += Callout2D_ItemSelected;

            // Without a navigation bar the callout frame is moved down 20 units from the top.
            if (!NavigationPage.GetHasNavigationBar(this))
            {
                Callout2D.FrameMargin.Top += 20;
            }

            PageGrid.Children.Add(Callout2D, 0, 0);
        }

        /// <summary>
        /// Lists only the object types the user may edit: work orders and tickets need
        /// AllowEditPreventiveMaintenance, and assets and image registrations need
        /// AllowEditBuildingParts. If neither is allowed, the sheet offers only Cancel.
        /// </summary>
        async void Callout2D_PrimaryClicked()
        {
            var position = TileView.Selection.MapPosition;

            List<string> options = new List<string>();
            if (UserCache.Instance.Settings.AllowEditPreventiveMaintenance)
            {
                options.Add(L.T("Work order"));
                options.Add(L.T("Ticket"));
            }

            if (UserCache.Instance.Settings.AllowEditBuildingParts)
            {
                options.Add(L.T("Asset"));
                options.Add(L.T("Image registration"));
            }

            string result = await DisplayActionSheet(
                L.T("Select object type"), L.T("Cancel"), null, options.ToArray());

            // The selection is stored even when the sheet is cancelled. The Add* methods below
            // read these fields, not the view model. A missing room becomes -1, and a missing map
            // position becomes (0,0).
            selectedFloorMasterID = ViewModel.Selection.FloorFM.MasterID;
            selectedBuildingMasterID = ViewModel.Selection.BuildingFM.MasterID;
            selectedDrawingMasterID = ViewModel.DrawingMasterID;
            selectedRoomMasterID = ViewModel.SelectedRoomMasterID ?? -1;
            MapPos = position.GetValueOrDefault();

            // The choice is matched against the same translated strings that were offered. Any
            // other result, including Cancel, creates nothing but still reloads the registrations.
            if (result == L.T("Work order"))
            {
                AddWorkOrder();
                ViewModel.ObjectTypeToDisplay = CalbedexFmObjectTypeEnum.WorkOrder;

            }
            else if (result == L.T("Asset"))
            {
                AddAsset();
                ViewModel.ObjectTypeToDisplay = CalbedexFmObjectTypeEnum.AssetOne;
            }
            else if (result == L.T("Image registration"))
            {
                AddImageRegistration();
                ViewModel.ObjectTypeToDisplay = CalbedexFmObjectTypeEnum.WorkOrder;
            }
            else if (result == L.T("Ticket"))
            {
                AddTicket();
                // The ticket choice switches the displayed type to PeriodicalInspection, the same
                // type ID that Callout2D_ItemSelected opens as a PM report.
                ViewModel.ObjectTypeToDisplay = CalbedexFmObjectTypeEnum.PeriodicalInspection;
            }

            UpdateRegistrations();
        }

        /// <summary>
        /// Builds the placement from the stored building and room IDs. The room name is looked up
        /// only for a positive ID, but the room ID is copied either way, so -1 is passed on when
        /// there is no room.
        /// </summary>
        PlacementResponse GetPlacementResponse()
        {

            var PlacementResponse = new PlacementResponse();

            PlacementResponse.BuildingName = BuildingCache.Instance.GetBuilding(selectedBuildingMasterID).Name;
            PlacementResponse.BuildingMasterID = selectedBuildingMasterID;

            if (selectedRoomMasterID > 0)
            {
                PlacementResponse.RoomName = RoomReportCache.Instance.GetRoom(selectedRoomMasterID).Name;
            }
            PlacementResponse.RoomMasterID = selectedRoomMasterID;

            return PlacementResponse;
        }

        void AddTicket()
        {
            var emptyTicket = FM.Service.RpcUtilities.GetEmptyTicket();
            // A position is copied only when both coordinates are nonzero, because (0,0) from
            // GetValueOrDefault means no position. A real point with either coordinate at 0 is
            // dropped as well.
            if (MapPos.X != 0 && MapPos.Y != 0)
            {
                emptyTicket.MapX = MapPos.X;
                emptyTicket.MapY = MapPos.Y;
            }
            if (selectedRoomMasterID > 0)
            {
                emptyTicket.RelatedRoomMasterID = selectedRoomMasterID;
            }
            emptyTicket.FloorMasterID = selectedFloorMasterID;
            emptyTicket.DrawingMasterID = selectedDrawingMasterID;

            // Unlike the floor and drawing, the building comes from the live selection, not from
            // the stored field.
            emptyTicket.RelatedBuildingMasterID = ViewModel.Selection.BuildingFM.MasterID;

            var editTicketPage = new EditTicketPage(emptyTicket);
            editTicketPage.OnSendCompleted += TicketCreated;
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(editTicketPage), true, false);
            Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Reloads the registrations, then detaches from the page so it runs once. It then waits
        /// for the next Sent from the ticket outbox, so the signs are reloaded again after the
        /// server accepts the ticket.
        /// </summary>
        void TicketCreated(object sender, EditTicketViewModel editTicketViewModel)
        {
            UpdateRegistrations();
            (sender as EditTicketPage).OnSendCompleted -= TicketCreated;
            Outbox<TicketAction>.Instance.Sent += TicketSent;
        }

        void TicketSent(object sender, TicketAction e)
        {
            // Unsubscribes on the first Sent event, whichever ticket it carries, so this handler
            // fires once for each time it is subscribed.
            Outbox<TicketAction>.Instance.Sent -= TicketSent;
            UpdateRegistrations();
        }

        /// <summary>
        /// Also tied to the map position and drawing, but the room is not set on the work order
        /// itself. The room and building reach the edit view model only through
        /// GetPlacementResponse.
        /// </summary>
        void AddWorkOrder()
        {
            //Create an empty workorder with some default values.
            var emptyWorkOrder = FM.Service.RpcUtilities.GetEmptyWorkOrder();
            if (MapPos.X != 0 && MapPos.Y != 0)
            {
                emptyWorkOrder.MapX = MapPos.X;
                emptyWorkOrder.MapY = MapPos.Y;
            }
            emptyWorkOrder.FloorMasterID = selectedFloorMasterID;
            emptyWorkOrder.DrawingMasterID = selectedDrawingMasterID;

            var editViewModel = new EditWorkOrderViewModel(emptyWorkOrder, WorkOrderMobileAction.New);
            editViewModel.SetPlacement(GetPlacementResponse());

            var editWorkOrderPage = new EditWorkOrderPage(editViewModel);
            editWorkOrderPage.OnCompleted += WorkOrderCreated;
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(editWorkOrderPage), true, false);
            Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Same one-shot pattern as TicketCreated: reload, detach from the page, then wait for one
        /// Sent from the work order outbox.
        /// </summary>
        void WorkOrderCreated(object sender, EventArgs eventArgs)
        {
            UpdateRegistrations();
            (sender as EditWorkOrderPage).OnCompleted -= WorkOrderCreated;
            Outbox<WorkOrderAction>.Instance.Sent += WorkOrderSent;
        }

        /// <summary>
        /// Removes itself on the first Sent, then reloads so the newly sent work order can appear
        /// as a sign.
        /// </summary>
        void WorkOrderSent(object sender, WorkOrderAction e)
        {
            Outbox<WorkOrderAction>.Instance.Sent -= WorkOrderSent;
            UpdateRegistrations();
        }

        /// <summary>
        /// Fills the new asset from the stored selection. The room is set only for a positive ID,
        /// and the map position only when both coordinates are nonzero.
        /// </summary>
        void AddAsset()
        {
            var newAsset = RpcUtilities.GetNewAsset();
            newAsset.RelatedBuildingMasterID = selectedBuildingMasterID;
            newAsset.RelatedFloorMasterID = selectedFloorMasterID;
            newAsset.RelatedDrawingMasterID = selectedDrawingMasterID;

            if (selectedRoomMasterID > 0)
            {
                newAsset.RelatedRoomMasterID = selectedRoomMasterID;
            }
            if (MapPos.X != 0 && MapPos.Y != 0)
            {
                newAsset.MapX = MapPos.X;
                newAsset.MapY = MapPos.Y;

            }

            var addAssetPage = new AddAssetPage(newAsset, true);
            addAssetPage.AddAssetSent += AssetCreated;
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addAssetPage), true, false);
            Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Same one-shot pattern as the others, using the page's AddAssetSent event and the asset
        /// outbox.
        /// </summary>
        void AssetCreated(object sender, EventArgs eventArgs)
        {
            UpdateRegistrations();
            (sender as AddAssetPage).AddAssetSent -= AssetCreated;
            Outbox<AssetAction>.Instance.Sent += AssetSent;
        }

        void AssetSent(object sender, AssetAction e)
        {
            Outbox<AssetAction>.Instance.Sent -= AssetSent;
            UpdateRegistrations();
        }

        /// <summary>
        /// Image registrations get no completion handler, so the signs are not reloaded when this
        /// page finishes. The view model receives the room ID as stored, which may be -1.
        /// </summary>
        void AddImageRegistration()
        {
            var page = new AddImageRegistrationPage(new AddImageRegistrationViewModel(selectedFloorMasterID, selectedBuildingMasterID, selectedRoomMasterID, MapPos));
            Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true, false);
            Navigation.PopPopupAsyncFixed(true);
        }

        /// <summary>
        /// Does nothing when no room is selected. Otherwise it opens the room report, and any edit
        /// there triggers RefreshRooms.
        /// </summary>
        async void Callout2D_InfoClicked()
        {
            if (!ViewModel.SelectedRoomMasterID.HasValue)
                return;

            var roomReport = new RoomReportPage(ViewModel.SelectedRoomMasterID.Value, "");
            roomReport.RoomEdited += RefreshRooms;
            await Navigation.PushAsyncFixed(roomReport);
        }

        /// <summary>
        /// Reloads the room cache first. The view work runs on the main thread: rooms are fetched
        /// again, then the callout is closed and the room deselected.
        /// </summary>
        void RefreshRooms(object sender, EventArgs e)
        {
            RoomReportCache.Instance.Update(false, true);

            Device.BeginInvokeOnMainThread(() =>
            {
                TileView.GetRooms();
                CloseCallout2D();
                TileView.DeselectRoom();
            });
        }

        /// <summary>
        /// The callout is closed before any report is opened, and an item of any other type is only
        /// closed. Work orders and PeriodicalInspection items both open the PM report, using a
        /// compact item built from the callout item's ID, type and text.
        /// </summary>
        void Callout2D_ItemSelected(object sender, DrawingCalloutItem e)
        {
            CloseCallout2D();

            if (e.TypeID == (int)CalbedexFmObjectTypeEnum.WorkOrder)
            {
                var selectedWorkOrder = new WorkOrderCompactItem()
                {
                    MasterID = e.ID,
                    ObjectType = (CalbedexFmObjectTypeEnum)e.TypeID,
                    Title = e.Text
                };


                var reportPage = new PMReportPage(new PMReportViewModel(selectedWorkOrder));
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsyncFixed(reportPage));
            }
            else if (e.TypeID == (int)CalbedexFmObjectTypeEnum.PeriodicalInspection)
            {
                var selectedTicket = new WorkOrderCompactItem()
                {
                    MasterID = e.ID,
                    ObjectType = (CalbedexFmObjectTypeEnum)e.TypeID,
                    Title = e.Text
                };

                var reportPage = new PMReportPage(new PMReportViewModel(selectedTicket));
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsyncFixed(reportPage));
            }
            else if (e.TypeID == (int)CalbedexFmObjectTypeEnum.AssetOne)
            {
                var assetPage = new AssetReportPage(e.ID, e.Text);
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsyncFixed(assetPage));
            }
        }

        /// <summary>
        /// Can be called when no callout exists, in which case it only deselects and refreshes.
        /// Otherwise it detaches the selection handler, removes the callout from the grid if
        /// present, closes it and clears the field, so the next callout must come from
        /// CreateCallout2D.
        /// </summary>
        void CloseCallout2D()
        {
            if (Callout2D != null)
            {
                Callout2D.ItemSelected -= Callout2D_ItemSelected;
                if (PageGrid.Children.Contains(Callout2D))
                    PageGrid.Children.Remove(Callout2D);
            }

            Callout2D?.Close();

            Callout2D = null;

            TileView?.DeselectRoom();
            TileView?.RequestRefresh();
        }

        /// <summary>
        /// The spot is passed by ref so that a new image created on first use is stored in the
        /// caller's field. It is copied to a local because a ref parameter cannot be captured by
        /// the lambda.
        /// </summary>
        void SetCalloutSpot(ref Image calloutSpot, bool visible, Point? position = null, double paddingX = 0, double paddingY = 0)
        {
            bool add = false;

            if (calloutSpot == null)
            {
                add = true;
                calloutSpot = CreateCalloutSpot(20);
            }

            var spot = calloutSpot;

            Device.BeginInvokeOnMainThread(() =>
            {
                // A new spot goes into cell 0,0, and the callout is raised so the spot never
                // covers it.
                if (add)
                {
                    PageGrid.Children.Add(spot, 0, 0);
                    if (Callout2D != null)
                    {
                        PageGrid.RaiseChild(Callout2D);
                    }
                }

                if (position != null)
                {
                    // Subtracting 10 centers the 20-unit spot made in CreateCalloutSpot on the
                    // point. For example, a position of (100,50) with no padding gives a
                    // translation of (90,40).
                    spot.TranslationX = position.Value.X - 10 + paddingX;
                    spot.TranslationY = position.Value.Y - 10 + paddingY;
                }

                spot.IsVisible = visible;
            });
        }

        /// <summary>
        /// Makes a square, top-left-anchored spot that starts hidden, so SetCalloutSpot decides
        /// when it is shown.
        /// </summary>
        Image CreateCalloutSpot(double size)
        {
            var spot = new Image
            {
                Source = ImageSource.FromFile("SpotTexture.png")
            };

            spot.WidthRequest = size;
            spot.HeightRequest = size;
            spot.VerticalOptions = LayoutOptions.Start;
            spot.HorizontalOptions = LayoutOptions.Start;
            spot.IsVisible = false;

            return spot;
        }

        void ViewModel_RegistrationsUpdated(object sender, System.EventArgs e)
        {

            UpdateRegistrations();
        }

        /// <summary>
        /// Builds the filter summary by adding one space-separated part after the type name for
        /// each active filter. For example, with type text T and search "pump" only, the result is
        /// "T containing 'pump'" (translated).
        /// </summary>
        private string FilterToString()
        {
            string text;
            text = ObjectTypeHelper.GetStringForType(ViewModel.ObjectTypeToDisplay);

            if (Filter.Disciplines.Any())
            {
                var selectedDisciplines =
                    UserCache.Instance.AssetHierarchyCache.Disciplines.Where(d => Filter.Disciplines.Contains(d.MasterID)).ToList();

                text +=
                    $" {string.Join(", ", selectedDisciplines.Select(mobile => mobile.Name).ToList())}";
            }

            if (!string.IsNullOrEmpty(Filter.SearchText))
            {
                text += $" {L.T("containing")} '{Filter.SearchText}'";
            }

            if (Filter.WorkOrderPriority.Any())
            {
                text += $" {L.T("Priority")} {string.Join(", ", Filter.WorkOrderPriority.Select(WorkOrderUtilities.PriorityToString).ToList())}";
            }
            if (Filter.Sections.Any())
            {
                text += $" {string.Join(", ", Filter.Sections.Select(x => x.Name).ToList())}";
            }

            if (Filter.WorkOrderStatus.Any())
            {
                text += $" {L.T("Status")} {string.Join(", ", Filter.WorkOrderStatus.Select(WorkOrderUtilities.StatusToString).ToList())}";
            }

            // The due filter adds text only when it is not All.
            if (Filter.WorkOrderDueFilter != WorkOrderDueFilterEnum.All)
            {
                switch (Filter.WorkOrderDueFilter)
                {
                    case WorkOrderDueFilterEnum.All:
                        text += $" {L.T("All")}";
                        break;
                    case WorkOrderDueFilterEnum.Overdue:
                        text += $" {L.T("Overdue")}";
                        break;
                    case WorkOrderDueFilterEnum.Today:
                        text += $" {L.T("Today")}";
                        break;
                    case WorkOrderDueFilterEnum.Tomorrow:
                        text += $" {L.T("Tomorrow")}";
                        break;
                    case WorkOrderDueFilterEnum.ThisWeek:
                        text += $" {L.T("This week")}";
                        break;
                    case WorkOrderDueFilterEnum.ThisMonth:
                        text += $" {L.T("This month")}";
                        break;
                    default:
                        text = $"{text} ";
                        break;
                }
            }


            return text;
        }

        /// <summary>
        /// True only when there is no search text. FilterItemCache_CacheChanged shows the filter
        /// bar in exactly the opposite case.
        /// </summary>
        private bool ShowButton()
        {
            if (!string.IsNullOrEmpty(Filter.SearchText))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Recomputes the summary texts, then decides which signs to draw. A null or empty filter
        /// item list leaves every sign position visible.
        /// </summary>
        private void FilterItemCache_CacheChanged(object sender, EventArgs e)
        {
            ViewModel.FilterText = FilterToString();
            ViewModel.ShowFilterButton = ShowButton();
            ViewModel.ShowFilterBar = !ShowButton();

            //Apply filters to signpositions
            var viewObjects = signPositions;

            var filterItemList = UserCache.Instance.FilterItemCache.FilterItems;
            if (filterItemList != null && filterItemList.Any())
            {
                // A sign is kept when its master ID matches any filter item that passes the
                // current filter. For example, 3 matches out of 5 signs gives the sub-text "3
                // results".
                var filterItemListToUse = filterItemList.Where(item => Filter.IncludeItem(item)).ToList();

                viewObjects = new List<SignPosition>();
                foreach (var item in signPositions)
                {
                    if (filterItemListToUse.Any(x => x.CompareMasterID(item)))
                    {
                        viewObjects.Add(item);
                    }
                }
            }

            ViewModel.FilterSubText = viewObjects.Count + " " + L.T("Results").ToLower();

            // The refresh and the new sign list are sent to the main thread as two separate calls,
            // and each one checks that TileView still exists.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                TileView?.RequestRefresh();
            });

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var positions = viewObjects.Select(x => (x.Name, new Double2(x.MapX, x.MapY), x.Color)).ToList();
                TileView?.SetTextSigns(positions);
            });

        }
        /// <summary>
        /// Only replaces the signPositions field, and only when registrations can be shown. Drawing
        /// the signs happens later, in FilterItemCache_CacheChanged.
        /// </summary>
        async void UpdateRegistrations()
        {
            if (ViewModel.CanShowRegistrations)
            {
                signPositions = await ViewModel.GetSignPositions();
            }
        }

        void ViewModel_Opening3D(object sender, System.EventArgs e)
        {
            Open3D();
        }

        /// <summary>
        /// Undoes what Open3D sets up: it closes the 3D callout, hides the defect spot, clears the
        /// peeled colors, then lays the page out again for the current Showing3D value.
        /// </summary>
        void ViewModel_Closing3D(object sender, System.EventArgs e)
        {
            CloseCallout3D();
            TileView.HideSpot(ResourceManager.Type.CalbedexFmDefect);
            ViewModel.Selection.PeeledColors?.Clear();
            UpdateLayout(ViewModel.Showing3D, null);
        }

        /// <summary>
        /// With no selected position, the map center is used. Otherwise the map is moved to the
        /// selection, unless Open3DOnReady is set.
        /// </summary>
        void Open3D()
        {
            if (ViewModel.Selection.MapPosition == null)
            {
                ViewModel.Selection.MapPosition = TileView?.Center;
            }
            else if (!ViewModel.Open3DOnReady)
            {
                TileView.Center = ViewModel.Selection.MapPosition.Value;
            }

            ViewModel.Showing3D = true;
            UpdateRegistrations();

            // The 2D callout is closed and free 3D opened only in the layout callback, after the
            // layout has been updated for 3D.
            UpdateLayout(ViewModel.Showing3D, () =>
            {
                CloseCallout2D();

                OpenFree3D();
            });
        }

        /// <summary>
        /// The page counts as horizontal when it is wider than tall. Both callouts are closed only
        /// when this changes, and the layout and float bar text are updated on every size change.
        /// </summary>
        void MainGrid_SizeChanged(object sender, System.EventArgs e)
        {
            var useHorizontal = MainGrid.Width > MainGrid.Height;

            if (useHorizontal != IsHorizontalLayout)
            {
                CloseCallout2D();
                CloseCallout3D();
            }

            IsHorizontalLayout = useHorizontal;

            UpdateLayout(ViewModel.Showing3D);

            ViewModel.UpdateFloatBarLabelText();
        }
    }
}
