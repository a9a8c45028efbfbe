/*
 * Lets the user pick a room, and optionally a map position, in a building, either from a
 * searchable list or by tapping a floor-plan drawing. The constructor builds the view model,
 * subscribes to its events, chooses the starting view mode from user config and calls
 * UpdateVisibility to show the list or the drawing. Choosing a floor goes one of two ways: help
 * desk users get a floor list page, and everyone else gets a drawing tree page after the hierarchy
 * is fetched behind a popup. Both handlers clear the selected room, fetch new drawing info when
 * the drawing changes, and call SetDrawingAsync, which creates the tile map view on first use.
 * Room and position choices are raised again as this page's RoomSelected and PositionSelected
 * events.
 */
using Common.Controls;
using Common.Converters;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using RalsaRo.Geometry2D;
using FM.Controls;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Service;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Common.Caching;
using FMApp.DependencyServices;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectRoomPage : ContentPage
    {
        /// <summary>
        /// Public field that also serves as the page's BindingContext, so XAML bindings and the
        /// event handlers below share this one instance.
        /// </summary>
        public SelectRoomViewModel ViewModel;

        /// <summary>
        /// Stays null until SetDrawingAsync first gets a positive drawing id, which is why most
        /// uses go through null-conditional access.
        /// </summary>
        private RoomDrawingTileMapView TileView;

        public SelectRoomPage(
            int buildingMasterId, 
            int selectedRoomMasterID, 
            Double2? mapPos = null, 
            bool positionSelectable = false, 
            BimSelection selection = null)
        {
            // The view model is created and set as BindingContext before InitializeComponent, so
            // the XAML bindings resolve against it as the page loads.
            ViewModel = new SelectRoomViewModel(buildingMasterId, selectedRoomMasterID, mapPos, positionSelectable, selection);
            BindingContext = ViewModel;
            InitializeComponent();

            // The handlers are attached before Update(true) runs, so any event that the first
            // update raises already reaches this page.
            ViewModel.ScrollToRow += ScrollToRow;
            ViewModel.SelectFloorClicked += ViewModel_SelectFloorClicked;
            ViewModel.AllRoomsSelected += ViewModel_AllRoomsSelected;
            ViewModel.RoomSelected += ViewModel_RoomSelected;
            ViewModel.PositionSelected += ViewModel_PositionSelected;
            ViewModel.DrawingSelected += ViewModel_DrawingSelected;
            ViewModel.FloorContainsNoDrawings += ViewModel_FloorContainsNoDrawings;
            
            ViewModel.Update(true);
            
            // Options are set before SelectedOptionID is assigned. Their IDs are ViewMode names,
            // but UpdateVisibility parses them as RoomListType, so both enums need the same names
            // for Drawing and List.
            ViewTypeSegmentedControl.Children = GetSegmentedControlOptions();

            // Help desk users, or any run without a UserConfig, always start on the drawing.
            // Otherwise the stored preference is used, and a stored None falls back to Drawing.
            if (UserConfig.Instance != null && !WS.IsHelpDesk)
            {
                var viewTypeToSet = UserConfig.Instance.RoomListType;
                if (viewTypeToSet == RoomListType.None)
                {
                    viewTypeToSet = RoomListType.Drawing;
                }

                ViewTypeSegmentedControl.SelectedOptionID = viewTypeToSet.ToString();
            }
            else
            {
                ViewTypeSegmentedControl.SelectedOptionID = ViewMode.Drawing.ToString();
            }

            // The handler is attached only after the initial option is set, so that assignment
            // does not run UpdateVisibility; the constructor calls it once itself at the end.
            ViewTypeSegmentedControl.ValueChanged += ViewTypeSegmentedControl_ValueChanged;

            this.SetToolbarTitleCommand(ViewModel.SelectFloorCommand);

            // Clear takes the same path as choosing all rooms: a RoomMobile with MasterID 0 is
            // dispatched as the selection.
            ClearButton = new ToolbarItem()
            {
                Icon = "Close_white.png",
                Text = L.T("Clear"),
                Command = new ClickCommand(() =>
                {
                    ViewModel_AllRoomsSelected(this, null);
                }),
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
            };

            // Queued on the main thread, this runs once when the page is built. It adds Clear when
            // the view model already has a selected room or position, and removes it otherwise.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ViewModel.HasSelectedPosition || ViewModel.HasSelectedRoom)
                {
                    if (!ToolbarItems.Contains(ClearButton))
                    {
                        ToolbarItems.Add(ClearButton);
                    }
                }
                else
                {
                    if (ToolbarItems.Contains(ClearButton))
                    {
                        ToolbarItems.Remove(ClearButton);
                    }
                }
            });

            UpdateVisibility();
        }

        /// <summary>
        /// Read by OnAppearing so that the floor selection opens on its own only the first time the
        /// page appears.
        /// </summary>
        private bool firstTimeAppearing = true;

        ToolbarItem _clearButton;
        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned.
        /// </summary>
        public ToolbarItem ClearButton
        {
            get { return _clearButton; }
            set
            {
                if (Equals(_clearButton, value))
                {
                    return;
                }

                _clearButton = value;
                OnPropertyChanged(nameof(ClearButton));
            }
        }

        /// <summary>
        /// Builds a placeholder room with MasterID 0 and a localized "All rooms" name. It reads
        /// Selection.BuildingFM, so a building must already be selected.
        /// </summary>
        private void ViewModel_AllRoomsSelected(object sender, EventArgs e)
        {
            DispatchRoomSelected(new RoomMobile()
            {
                MasterID = 0,
                Name = L.T("All rooms"),
                BuildingMasterId = ViewModel.Selection.BuildingFM.MasterID
            });
        }

        private ActivityPopupPage drawingSelectionActivityPopupPage;

        /// <summary>
        /// The alert is not awaited; the handler returns at once.
        /// </summary>
        private void ViewModel_FloorContainsNoDrawings(object sender, EventArgs e)
        {
            DisplayAlert(L.T("No floor plans"), L.T("No drawing exists for this level"), L.T("Close"));
        }

        /// <summary>
        /// SetDrawingAsync is async void, so this starts it and does not wait for the drawing or
        /// its labels.
        /// </summary>
        private void ViewModel_DrawingSelected(object sender, int masterID)
        {
            SetDrawingAsync(masterID);
        }

        /// <summary>
        /// Returns silently when no building is selected or its MasterID is not positive. Floors
        /// come from FloorCache, and an empty result shows an alert instead of any picker.
        /// </summary>
        private async void ViewModel_SelectFloorClicked(object sender, EventArgs e)
        {
            if (ViewModel?.Selection?.BuildingFM == null || ViewModel.Selection.BuildingFM.MasterID <= 0)
            {
                return;
            }

            var floorsForSelectedBuilding = FloorCache.Instance.GetFloorsForBuilding(ViewModel.Selection.BuildingFM.MasterID).ToList();

            if (floorsForSelectedBuilding.Count == 0)
            {
                // We are dealing with a building without any floors. 
                await DisplayAlert(L.T("No floor plans"), L.T("The selected building does not have any floor plans."), L.T("OK"));
                return;
            }
            else if (WS.IsHelpDesk)
            {
                // The current floor's MasterID is passed, or 0 when no floor is set yet; the
                // result arrives through OnHelpDeskFloorSelected.
                var floorListPage = new SelectFloorPage(
                    ViewModel.Selection.BuildingFM.MasterID,
                    ViewModel.Selection.FloorFM?.MasterID ?? 0,
                    false);
                floorListPage.FloorSelected += OnHelpDeskFloorSelected;
                await Navigation.PushAsyncFixed(floorListPage, true);
                return;
            }

            // Drawing tree view.
            List<DrawingHierarchyItem> drawingHierarchyItems;
            // A busy popup stays open while the drawing hierarchy downloads and is closed both on
            // success and on failure. Any exception pops the popups and ends the flow with no
            // message and no tree page.
            try
            {
                // Drawing selection popup.
                drawingSelectionActivityPopupPageViewModel = new PopupDrawingSelectionViewModel();
                drawingSelectionActivityPopupPage = new ActivityPopupPage(drawingSelectionActivityPopupPageViewModel, true);
                drawingSelectionActivityPopupPage.Closed += PopDrawingSelectClosed;
                await Navigation.PushPopupAsyncFixed(drawingSelectionActivityPopupPage, true);

                if (WS.IsHelpDesk)
                {
                    drawingHierarchyItems = await WS.S.GetDrawingHierarchyForBuildingForHelpDeskAsync(ViewModel.Selection.BuildingFM.MasterID);
                }
                else
                {
                    drawingHierarchyItems = await WS.S.GetDrawingHierarchyForBuildingAsync(ViewModel.Selection.BuildingFM.MasterID);
                }

                drawingSelectionActivityPopupPageViewModel.Completed();

                // Pop the popups
                await Navigation.PopAllPopupAsyncFixed(true);
            }
            catch (Exception)
            {
                await Navigation.PopAllPopupAsyncFixed(true);
                return;
            }

            // The current drawing id is passed so the tree can mark it, or -1 when there is none.
            // The flag set next lets OnAppearing tell that the user left the tree without picking
            // a drawing.
            var drawingTreePage = new DrawingSelectionTreePage(DrawingSelectionMode.None, drawingHierarchyItems, ViewModel?.Selection?.DrawingInfo?.DrawingMasterID ?? -1, null);
            drawingTreePage.DrawingItemSelected += DrawingSelected;
            openedDrawingSelectionTreePage = true;
            await Navigation.PushAsyncFixed(drawingTreePage, true);
        }

        private PopupDrawingSelectionViewModel drawingSelectionActivityPopupPageViewModel;

        /// <summary>
        /// Used by the help desk flow. It clears the room selection and resets the list scroll when
        /// the floor id changes, with a null floor counted as id 0. The drawing is the floor's
        /// default when that is positive, otherwise its first drawing id; when the floor has no
        /// drawings the id is 0 and SetDrawingAsync ignores it.
        /// </summary>
        private async void OnHelpDeskFloorSelected(object sender, FloorInfo floor)
        {
            // Deselect room. 
            ViewModel.SelectedRoomMasterID = 0;

            // If the new floor has another id, the room list must be updated. 
            if (ViewModel.Selection.FloorFM != null)
            {
                if (ViewModel.Selection.FloorFM.MasterID != (floor?.MasterID ?? 0))
                {
                    ScrollToRow(null, 0);
                }
            }

            // Store selected floor.
            ViewModel.Selection.FloorFM = floor;

            // Get the drawing for the selected floor.
            var drawingMasterID = floor.DefaultDrawingMasterID > 0 ?
                floor.DefaultDrawingMasterID : floor.DrawingMasterIds.FirstOrDefault();

            // Get the "real" drawing info and update the Selection.
            if (ViewModel.Selection.DrawingInfo == null || ViewModel.Selection.DrawingInfo.DrawingMasterID != drawingMasterID)
            {
                // When the drawing info request throws, the error is swallowed and Selection keeps
                // its earlier drawing info, but the new floor is still stored.
                IsBusy = true;
                try
                {
                    var drawingInfo = await WS.S.GetDrawingInfoAsync(drawingMasterID);
                    // Selection is replaced with a new BimSelection rather than edited, so the
                    // building, the chosen floor and the fetched drawing info are combined here.
                    ViewModel.Selection = BimSelection.From(ViewModel.Selection.BuildingFM, ViewModel.Selection.FloorFM, drawingInfo);
                }
                catch (Exception)
                {
                }
            }

            // Update without updating the picker.
            ViewModel.Update(true);

            // Get the real drawing info.
            SetDrawingAsync(drawingMasterID);

            // Move back to the parent page.
            await Navigation.PopAsyncFixed(true);
        }

        /// <summary>
        /// Unsubscribes from the tree page first, and clears the flag so that OnAppearing does not
        /// pop this page when the tree closes. The floor is the first cached floor whose drawing
        /// ids contain the chosen drawing; when none matches, FloorFM becomes null while the
        /// drawing is still loaded.
        /// </summary>
        private async void DrawingSelected(object sender, HierarchicalDrawingItem hierarchicalDrawingItem)
        {
            (sender as DrawingSelectionTreePage).DrawingItemSelected -= DrawingSelected;
            openedDrawingSelectionTreePage = false;

            var floor = FloorCache.Instance.GetFloorsForBuilding(ViewModel.Selection.BuildingFM.MasterID)
                              .FirstOrDefault(f => f.DrawingMasterIds.Contains(hierarchicalDrawingItem.DrawingID));

            // Deselect room. 
            ViewModel.SelectedRoomMasterID = 0;

            // If the new floor has another id, the room list must be updated. 
            if (ViewModel.Selection.FloorFM != null)
            {
                if (ViewModel.Selection.FloorFM.MasterID != (floor?.MasterID ?? 0))
                {
                    ScrollToRow(null, 0);
                }
            }

            // Store selected floor.
            ViewModel.Selection.FloorFM = floor;

            // Get the drawing for the selected floor.
            var drawingMasterID = hierarchicalDrawingItem.DrawingID;

            // Get the "real" drawing info and update the Selection.
            if (ViewModel.Selection.DrawingInfo == null || ViewModel.Selection.DrawingInfo.DrawingMasterID != drawingMasterID)
            {
                IsBusy = true;
                try
                {
                    var drawingInfo = await WS.S.GetDrawingInfoAsync(drawingMasterID);
                    ViewModel.Selection = BimSelection.From(ViewModel.Selection.BuildingFM, ViewModel.Selection.FloorFM, drawingInfo);
                }
                catch (Exception)
                {
                }
            }

            // Update without updating the picker.
            ViewModel.Update(true);

            // Get the real drawing info.
            SetDrawingAsync(drawingMasterID);

            // Move back to the parent page.
            await Navigation.PopAsyncFixed(true);
        }

        private void ViewTypeSegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// Ids of 0 or less are ignored. On the first valid id the tile view is built on the main
        /// thread; later calls clear its room and position selection and load the new drawing into
        /// the existing view.
        /// </summary>
        private async void SetDrawingAsync(int drawingMasterID)
        {
            if (drawingMasterID <= 0)
            {
                return;
            }

            if (TileView == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checked again inside the queued action, so two calls made before the first
                    // action runs do not create two tile views.
                    if (TileView != null)
                        return;
                    TileView = new RoomDrawingTileMapView
                    {
                        Selection = ViewModel.Selection
                    };
                    TileView.TileRenderInitialized += RequestARefresh;
                    TileView.StatusChanged += StatusChanged;
                    TileView.PreferredStatusBackgroundChanged += PreferredStatusBackgroundChanged;

                    TileView.SelectedRoomMasterID = ViewModel.SelectedRoomMasterID;
                    // The view model's position is copied into the tile view only when it is set
                    // and IsValid returns true.
                    if (ViewModel?.SelectedPosition != null)
                    {
                        if (ViewModel.SelectedPosition.Value.IsValid())
                        {
                            TileView.Selection.MapPosition = ViewModel.SelectedPosition;
                        }
                    }

                    TileView.SetDrawing(drawingMasterID, ViewModel.PositionSelectable);

                    // Bound through a negating converter, so the drawing is visible only while
                    // ShowStatusLabel is false, and the status label replaces it.
                    TileView.SetBinding(IsVisibleProperty, "ShowStatusLabel", BindingMode.OneWay, new NegateBooleanConverter());

                    TileView.Tapped += TileView_Tapped;

                    DrawingGrid.Children.Add(TileView, 0, 0);
                    global::Common.Utilities.Utilities.LowerChild(DrawingGrid, TileView);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (TileView?.Selection?.MapPosition != null)
                    {
                        TileView.Selection.MapPosition = null;
                    }

                    TileView.SelectedRoomMasterID = null;
                    TileView.SetDrawing(drawingMasterID, ViewModel.PositionSelectable);
                });
            }

            // Runs on the calling thread right after the tile view work is queued. Floor-plan
            // labels are fetched asynchronously and turned into text-only signs, all with the same
            // fixed color value.
            List<(string Text, Double2 Position, uint Color)> itemsTextOnly = new List<(string Text, Double2 Position, uint Color)>();
            var registrationSigns = await FMUtilities.GetFloorPlanLabels(drawingMasterID);
            itemsTextOnly.AddRange(registrationSigns.Select(x => (x.Text, x.Position, (uint)16777215)).ToList());

            // The refresh and the text signs are queued as separate actions after the labels
            // arrive; the null-conditional calls keep them from failing if TileView is still null.
            Device.BeginInvokeOnMainThread(() =>
            {
                TileView?.RequestRefresh();
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                TileView?.SetTextSigns(itemsTextOnly, true);
            });
        }

        /// <summary>
        /// Hooked to TileRenderInitialized, so the view redraws once its renderer is ready.
        /// </summary>
        private void RequestARefresh(object sender, EventArgs e)
        {
            TileView.RequestRefresh();
        }

        private bool openedDrawingSelectionTreePage;

        private void PopDrawingSelectClosed(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            Navigation.PopPopupAsyncFixed(true);
        }

        private void PreferredStatusBackgroundChanged(object sender, Color color)
        {
            ViewModel.PageStatusBackgroundColor = color;
        }

        /// <summary>
        /// Copies the tile view's status into the view model. The status label shows when there is
        /// a non-empty title or the view is busy; for example, an empty title with IsBusy true
        /// still shows it and hides the drawing. Any title also sets the page background to white.
        /// </summary>
        private void StatusChanged(object sender, EventArgs eventArgs)
        {
            var hasTitle = string.IsNullOrEmpty(TileView?.StatusTitle) == false;
            var isBusy = TileView?.IsBusy ?? false;
            ViewModel.StatusLabel = TileView?.StatusTitle;
            ViewModel.StatusDetail = TileView?.StatusDetail;
            ViewModel.DrawingIsBusy = isBusy;
            ViewModel.ShowRetryButton = TileView?.CanRetry ?? false;

            ViewModel.ShowStatusLabel = hasTitle || isBusy;

            if (hasTitle)
            {
                ViewModel.PageStatusBackgroundColor = Color.White;
            }
        }


        /// <summary>
        /// Cancelled taps are ignored. Otherwise the room under the tap becomes the view model's
        /// selected room, and when positions can be selected the tile view's current map position
        /// is copied as well.
        /// </summary>
        private void TileView_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }

            var tapPoint = e.Center;

            var roomMasterId = TileView.SelectedRoom(tapPoint);

            ViewModel.SelectedRoomMasterID = roomMasterId;

            if (ViewModel.PositionSelectable)
            {
                ViewModel.SelectedPosition = TileView.Selection.MapPosition;
            }

            TileView?.RequestRefresh();
        }

        /// <summary>
        /// Enum.Parse throws when the selected option ID is not a RoomListType name. The chosen
        /// mode is written to UserConfig, but the config is saved only for non-help-desk users.
        /// </summary>
        private void UpdateVisibility()
        {
            var selectedMode = ViewTypeSegmentedControl.SelectedOptionID;
            ViewModel.ViewMode = (RoomListType)Enum.Parse(typeof(RoomListType), selectedMode);

            ViewModel.UpdateBusy();

            switch (ViewModel.ViewMode)
            {
                case RoomListType.List:
                    {
                        DrawingGrid.IsVisible = false;
                        ListStack.IsVisible = true;
                        if (UserConfig.Instance != null)
                        {
                            UserConfig.Instance.RoomListType = RoomListType.List;
                        }
                    }
                    break;

                case RoomListType.Drawing:
                    {
                        DrawingGrid.IsVisible = true;
                        ListStack.IsVisible = false;
                        if (UserConfig.Instance != null)
                        {
                            UserConfig.Instance.RoomListType = RoomListType.Drawing;
                        }
                    }
                    break;
            }

            if (UserConfig.Instance != null && !WS.IsHelpDesk)
            {
                UserConfig.Instance.Save();
            }
        }

        /// <summary>
        /// Stays false until the first OnAppearing. Scroll requests made before then are stored in
        /// IndexToScrollTo and replayed on appearing, but a pending index of 0 is not replayed.
        /// </summary>
        private bool ReadyToScrollToList;
        private int IndexToScrollTo;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ReadyToScrollToList = true;

            if (IndexToScrollTo > 0)
            {
                RoomList?.ScrollToRow(IndexToScrollTo);
                IndexToScrollTo = 0;
            }

            // On the first appearance with no floor selected, the floor selection flow opens at
            // once. On later appearances, a still-set tree flag means the user backed out of the
            // drawing tree without choosing, so this page is popped too.
            if (firstTimeAppearing)
            {
                if (ViewModel.NoFloorSelected)
                {
                    ViewModel_SelectFloorClicked(null, EventArgs.Empty);
                }
            }
            else
            {
                if (openedDrawingSelectionTreePage)
                {
                    Navigation.PopAsync();
                }
            }

            // Renderer visibility is switched only on Android; other platforms do nothing here.
            SetMapVisibility(true);

            firstTimeAppearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SetMapVisibility(false);
        }

        private void SetMapVisibility(bool visible)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                TileView?.SetRendererVisibility(visible);
            }
        }

        /// <summary>
        /// Always queued on the main thread, and it either scrolls now or stores the index for
        /// OnAppearing, depending on ReadyToScrollToList.
        /// </summary>
        private void ScrollToRow(object sender, int index)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ReadyToScrollToList)
                {
                    RoomList?.ScrollToRow(index);
                }
                else
                {
                    IndexToScrollTo = index;
                }
            });
        }

        /// <summary>
        /// The view model is disposed when the back button is pressed, before the default back
        /// handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewModel?.Dispose();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The selected item is cast to RoomMobile and dispatched even when it is null, such as
        /// when the list selection is cleared.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as RoomMobile;
            DispatchRoomSelected(item);
        }

        private void ViewModel_RoomSelected(object sender, RoomMobile room)
        {
            DispatchRoomSelected(room);
        }

        /// <summary>
        /// A non-null room's MasterID is saved as the last used room, when a UserConfig exists.
        /// RoomSelected is raised even for a null room, with this page as the sender.
        /// </summary>
        private void DispatchRoomSelected(RoomMobile room)
        {
            if (room != null && UserConfig.Instance != null)
            {
                UserConfig.Instance.LastUsedRoomMasterID = room.MasterID;
                UserConfig.Instance.Save();
            }

            RoomSelected?.Invoke(this, room);
        }

        private void ViewModel_PositionSelected(object sender, RoomMobileAndMapPos position)
        {
            DispatchPositionSelected(position);
        }

        private void DispatchPositionSelected(RoomMobileAndMapPos position)
        {
            PositionSelected?.Invoke(this, position);
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        /// <summary>
        /// The option IDs are the ViewMode names, which UpdateVisibility reads back through the
        /// selected option.
        /// </summary>
        private List<SegmentedControlOption> GetSegmentedControlOptions()
        {
            var options = new List<SegmentedControlOption>
            {
                new SegmentedControlOption(ViewMode.Drawing.ToString()) { Text = L.T("Drawing") },
                new SegmentedControlOption(ViewMode.List.ToString()) { Text = L.T("List") }
            };

            return options;
        }

        /// <summary>
        /// Listeners receive "All rooms" as a RoomMobile with MasterID 0, from both the Clear
        /// button and the view model's AllRoomsSelected event.
        /// </summary>
        public event EventHandler<RoomMobile> RoomSelected;
        public event EventHandler<RoomMobileAndMapPos> PositionSelected;
        public event EventHandler<FloorInfo> FloorInfoSelected;
    }
}
