/*
 * A Xamarin.Forms layout for choosing where something is placed: a building, lot or GPS point, and
 * a room, floor, drawing and point on a drawing. Each property setter writes the choice both to
 * the view model's own fields and to its Placement object, then raises change notifications. The
 * constructor hooks the view model's button handlers. Each handler pushes a selection page and
 * subscribes to its result event. When the result arrives, the handler unsubscribes, pops the
 * page, sets the properties in order and raises PlacementChanged with the Placement. SetPlacement
 * swaps in a whole Placement and copies its fields back into the view model.
 */
using System;
using System.Windows.Input;
using Common.Converters;
using Common.Utilities;
using FM.Common;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Controls.PlacementControl;
using FM.Service;
using FMApp.DependencyServices;
using RalsaRo.Geometry2D;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FM.Controls.PlacementControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlacementControlView : StackLayout
    {
        /// <summary>
        /// Created in the constructor and used as the BindingContext; every property below reads
        /// and writes through it.
        /// </summary>
        public PlacementControlViewModel ViewModel;
        /// <summary>
        /// Raised at the end of each completed selection or clear, with ViewModel.Placement as the
        /// argument.
        /// </summary>
        public EventHandler<Placement> PlacementChanged;
        /// <summary>
        /// When set, the building button invokes this with null event args instead of opening the
        /// location page.
        /// </summary>
        public EventHandler BuildingClickedOverride;
        public ICommand ButtonClicked;

        /// <summary>
        /// The getter reads Placement, but the setter updates both Placement and the view model
        /// field. Assigning the current value returns early without notifying.
        /// </summary>
        public Building SelectedBuilding
        {
            get => ViewModel.Placement.SelectedBuilding;
            set
            {
                if(Equals(SelectedBuilding, value))
                    return;
                // The lifted comparison is false for null, so a null building or one with MasterID
                // 0 or below clears both fields. For example, a building with MasterID 0 stores
                // null.
                if(value?.MasterID > 0)
                {
                    ViewModel.SelectedBuilding = value;
                    ViewModel.Placement.SelectedBuilding = value;
                }
                else
                {
                    ViewModel.SelectedBuilding = null;
                    ViewModel.Placement.SelectedBuilding = null;
                }
                OnPropertyChanged(nameof(SelectedBuilding));
            }
        }

        /// <summary>
        /// Follows the same MasterID &gt; 0 rule as SelectedBuilding. A valid room also copies its
        /// FloorMasterId into ViewModel.FloorMasterID, and clearing leaves FloorMasterID unchanged.
        /// </summary>
        public RoomMobile SelectedRoom
        {
            get => ViewModel.Placement.SelectedRoom;
            set
            {
                if(Equals(SelectedRoom, value))
                    return;

                if(value?.MasterID > 0)
                {
                    ViewModel.SelectedRoom = value;
                    ViewModel.Placement.SelectedRoom = value;
                    ViewModel.FloorMasterID = value.FloorMasterId;
                }
                else
                {
                    ViewModel.SelectedRoom = null;
                    ViewModel.Placement.SelectedRoom = null;
                }
                // These names are notified so bindings that depend on the room or position
                // re-evaluate.
                OnPropertyChanged("RoomOrDrawingPositionSelected");
                OnPropertyChanged("ShowRoomSelection");
                OnPropertyChanged("ShowPositionSelection");
                OnPropertyChanged(nameof(SelectedRoom));
            }
        }

        /// <summary>
        /// Built from Placement.MapX and MapY. It is null unless both are set.
        /// </summary>
        public Double2? SelectedPosition
        {
            get => ViewModel.Placement.MapX.HasValue && ViewModel.Placement.MapY.HasValue
                       ? new Double2(ViewModel.Placement.MapX.Value, ViewModel.Placement.MapY.Value)
                       : (Double2?)null;
            set
            {
                // Nullable.Equals compares presence and value, so setting the same point again, or
                // null twice, does nothing.
                if(Nullable.Equals(SelectedPosition, value))
                    return;

                if(value.HasValue)
                {
                    ViewModel.SelectedDrawingPosition = value;
                    ViewModel.Placement.SelectedDrawingPosition = value;
                    ViewModel.Placement.MapX = value.Value.X;
                    ViewModel.Placement.MapY = value.Value.Y;
                }
                else
                {
                    ViewModel.SelectedDrawingPosition = null;
                    ViewModel.Placement.SelectedDrawingPosition = null;
                    ViewModel.Placement.MapX = null;
                    ViewModel.Placement.MapY = null;
                }

                OnPropertyChanged("RoomOrDrawingPositionSelected");
                OnPropertyChanged("ShowRoomSelection");
                OnPropertyChanged("ShowPositionSelection");
                OnPropertyChanged(nameof(SelectedPosition));
            }
        }
        /// <summary>
        /// The getter reads ViewModel.SelectedFloor rather than Placement. A null value clears
        /// nothing and only raises the notification.
        /// </summary>
        public FloorInfo SelectedFloor
        {
            get => ViewModel.SelectedFloor;
            set
            {
                if(Equals(SelectedFloor, value))
                    return;
                if(value != null)
                {
                    ViewModel.FloorMasterID = value.MasterID;
                    ViewModel.Placement.FloorMasterID = value.MasterID;
                    ViewModel.SelectedFloor = value;
                    ViewModel.Placement.SelectedFloor = value;
                }

                OnPropertyChanged(nameof(SelectedFloor));
            }
        }

        /// <summary>
        /// A plain drawing id with no validation. Zero or negative ids are stored as given.
        /// </summary>
        public int SelectedDrawing
        {
            get => ViewModel.DrawingMasterID;
            set
            {
                if(SelectedDrawing == value)
                    return;

                ViewModel.DrawingMasterID = value;
                ViewModel.Placement.DrawingMasterID = value;

                OnPropertyChanged(nameof(SelectedDrawing));
            }
        }

        /// <summary>
        /// X carries latitude and Y carries longitude. The setter updates
        /// Placement.SelectedGpsPosition but not ViewModel.SelectedGpsPosition.
        /// </summary>
        public Double2? SelectedLocation
        {
            get => ViewModel.Placement.Latitude.HasValue && ViewModel.Placement.Longitude.HasValue
                ? new Double2(ViewModel.Placement.Latitude.Value, ViewModel.Placement.Longitude.Value)
                : (Double2?)null;
            set
            {
                if(Nullable.Equals(SelectedLocation, value))
                    return;

                if(value.HasValue)
                {
                    ViewModel.Placement.SelectedGpsPosition = value;
                    ViewModel.Placement.Latitude = value.Value.X;
                    ViewModel.Placement.Longitude = value.Value.Y;
                }
                else
                {
                    ViewModel.Placement.SelectedGpsPosition = null;
                    ViewModel.Placement.Latitude = null;
                    ViewModel.Placement.Longitude = null;
                }

                OnPropertyChanged("LocationSelected");
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }

        /// <summary>
        /// Follows the same MasterID &gt; 0 rule as SelectedBuilding.
        /// </summary>
        public Lot SelectedLot
        {
            get => ViewModel.SelectedLot;
            set
            {
                if(Equals(SelectedLot, value))
                    return;
                if(value?.MasterID > 0)
                {
                    ViewModel.SelectedLot = value;
                    ViewModel.Placement.SelectedLot = value;
                }
                else
                {
                    ViewModel.SelectedLot = null;
                    ViewModel.Placement.SelectedLot = null;
                }
                OnPropertyChanged(nameof(SelectedLot));
            }
        }

        /// <summary>
        /// Carries BIM selection state between visits to SelectRoomPage. It is passed into each
        /// page, taken back from the page's view model when that is non-null, and reset by
        /// ClearRoomClicked.
        /// </summary>
        private BimSelection Selection = new BimSelection();

        public PlacementControlView()
        {
            ViewModel = new PlacementControlViewModel();
            ViewModel.SelectBuildingHandler += SelectBuildingClicked;
            ViewModel.SelectRoomHandler += SelectRoomClicked;
            ViewModel.ClearRoomHandler += ClearRoomClicked;
            ViewModel.SelectDrawingPositionHandler += SelectDrawingPositionClicked;
            // BindingContext is assigned before InitializeComponent, so the XAML bindings are
            // created against this view model.
            BindingContext = ViewModel;
            InitializeComponent();
        }

        void SelectBuildingClicked(object sender, EventArgs eventArgs)
        {
            if(BuildingClickedOverride != null)
            {
                BuildingClickedOverride?.Invoke(this, null);
                return;
            }
            // The location context is COBie when WS.IsHelpDesk is true and FM otherwise.
            var selectLocationPageSettings = new SelectLocationPageSettings(SelectLocationType.BuildingLotAndGps, WS.IsHelpDesk ? LocationContext.COBie : LocationContext.FM);
            var selectLocationPage = new SelectLocationPage(selectLocationPageSettings);
            // The handler removes itself when the page reports, so reopening the page doesn't
            // stack subscriptions.
            selectLocationPage.SelectionFinishedHandler += SelectionFinishedHandler;
            Navigation.PushAsync(selectLocationPage);
        }

        void SelectionFinishedHandler(object sender, SelectedLocation e)
        {
            (sender as SelectLocationPage).SelectionFinishedHandler -= SelectionFinishedHandler;
            Navigation.PopAsync();

            // Everything is cleared first so no part of an earlier choice survives. SelectedFloor
            // and SelectedDrawing are not cleared here.
            SelectedRoom = null;
            SelectedPosition = null;
            SelectedLot = null;
            SelectedLocation = null;
            SelectedBuilding = null;

            // A building takes precedence. Next comes a lot without a GPS point, then a GPS point
            // together with its lot, which may be null. If the result has none of these,
            // everything stays cleared and PlacementChanged still fires.
            if(e.SelectedBuilding != null)
            {
                SelectedBuilding = e.SelectedBuilding;
            }
            else if(e.SelectedLot != null && !e.SelectedPosition.HasValue)
            {
                SelectedLot = e.SelectedLot;
            }
            else if(e.SelectedPosition.HasValue)
            {
                SelectedLocation = e.SelectedPosition.Value;
                SelectedLot = e.SelectedLot;
            }
            PlacementChanged?.Invoke(this, ViewModel.Placement);
        }

        void SelectRoomClicked(object sender, EventArgs eventArgs)
        {
            // With a drawing point already chosen, the drawing-based room page opens. Otherwise
            // the list page for the current building opens.
            var hasDrawingPosition = ViewModel.SelectedDrawingPosition.HasValue;
            if(hasDrawingPosition)
            {
                // A missing building or room is passed as id 0.
                var selectRoom = new SelectRoomPage(ViewModel.Placement.SelectedBuilding?.MasterID ?? 0, ViewModel.Placement.SelectedRoom?.MasterID ?? 0, ViewModel.SelectedDrawingPosition, true, Selection);
                selectRoom.RoomSelected += RoomSelectedHandler;
                selectRoom.PositionSelected += PositionSelectedHandler;
                Navigation.PushAsync(selectRoom);
            }
            else
            {
                var selectRoom = new SelectRoomFromListPage(ViewModel.Placement.SelectedBuilding);
                selectRoom.RoomSelected += RoomFromListSelectedHandler;
                Navigation.PushAsync(selectRoom);
            }
        }

        void RoomFromListSelectedHandler(object sender, RoomMobile e)
        {
            (sender as SelectRoomFromListPage).RoomSelected -= RoomFromListSelectedHandler;
            Navigation.PopAsync(false);

            // Setting the room also sets FloorMasterID, and the floor is then looked up from the
            // cache. If the lookup returns null, SelectedFloor keeps its previous value. The map
            // point is cleared because a pick from the list has no position.
            SelectedRoom = e;
            FloorInfo floorInfo = FloorCache.Instance.GetFloor(e.FloorMasterId);
            SelectedFloor = floorInfo;
            SelectedPosition = null;

            PlacementChanged?.Invoke(this, ViewModel.Placement);
        }

        void ClearRoomClicked(object sender, EventArgs e)
        {
            SelectedRoom = null;
            SelectedPosition = null;
            // A fresh BimSelection means the next drawing page starts without the previous
            // selection.
            Selection = new BimSelection();
            PlacementChanged?.Invoke(this, ViewModel.Placement);
        }

        void SelectDrawingPositionClicked(object sender, EventArgs eventArgs)
        {
            // Opens the same page as the drawing branch of SelectRoomClicked, carrying the current
            // room, point and BIM selection.
            var selectRoom = new SelectRoomPage(ViewModel.Placement.SelectedBuilding?.MasterID ?? 0, ViewModel.Placement.SelectedRoom?.MasterID ?? 0,
                                                ViewModel.SelectedDrawingPosition, true, Selection);
            selectRoom.RoomSelected += RoomSelectedHandler;
            selectRoom.PositionSelected += PositionSelectedHandler;
            Navigation.PushAsync(selectRoom);
        }

        /// <summary>
        /// Both events are unsubscribed because either one ends the page. The room-only result
        /// clears any stored map point.
        /// </summary>
        void RoomSelectedHandler(object sender, RoomMobile e)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelectedHandler;
            (sender as SelectRoomPage).PositionSelected -= PositionSelectedHandler;
            Navigation.PopAsync(false);

            SelectedRoom = e;
            FloorInfo floorInfo = FloorCache.Instance.GetFloor(e.FloorMasterId);
            SelectedFloor = floorInfo;
            SelectedPosition = null;

            // The page's BIM selection is kept only when its view model provides one, so the next
            // visit resumes from it.
            if((sender as SelectRoomPage).ViewModel?.Selection != null)
                Selection = (sender as SelectRoomPage).ViewModel.Selection;

            PlacementChanged?.Invoke(this, ViewModel.Placement);
        }
        /// <summary>
        /// The room is set first, so FloorMasterID comes from the room. SelectedFloor then sets
        /// FloorMasterID from the floor the cache returns for e.FloorMasterID. The point is set
        /// last.
        /// </summary>
        void PositionSelectedHandler(object sender, RoomMobileAndMapPos e)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelectedHandler;
            (sender as SelectRoomPage).PositionSelected -= PositionSelectedHandler;
            Navigation.PopAsync();

            SelectedRoom = e.RoomMobile;
            SelectedDrawing = e.DrawingMasterID;
            FloorInfo floorInfo = FloorCache.Instance.GetFloor(e.FloorMasterID);
            SelectedFloor = floorInfo;
            SelectedPosition = new Double2(e.MapX, e.MapY);

            if((sender as SelectRoomPage).ViewModel?.Selection != null)
                Selection = (sender as SelectRoomPage).ViewModel.Selection;
            PlacementChanged?.Invoke(this, ViewModel.Placement);
        }

        /// <summary>
        /// Highlights the pressed layout in the green color.
        /// </summary>
        void StackLayout_OnDown(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = CalbedexUtil.CalbedexGreenColor;
        }

        /// <summary>
        /// Restores white when the press ends.
        /// </summary>
        void StackLayout_OnUp(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = Color.White;
        }

        /// <summary>
        /// The caller's Placement object becomes the one the property setters change from now on.
        /// Only LocationSelected and BuildingSelected are notified, and DrawingMasterID and
        /// FloorMasterID are not copied into the view model.
        /// </summary>
        public void SetPlacement(Placement placement)
        {
            // Assigned first because the property getters read from Placement.
            ViewModel.Placement = placement;

            ViewModel.SelectedBuilding = placement.SelectedBuilding;
            ViewModel.SelectedRoom = placement.SelectedRoom;
            ViewModel.SelectedLot = placement.SelectedLot;
            ViewModel.SelectedAsset = placement.SelectedAsset;
            ViewModel.SelectedFloor = placement.SelectedFloor;

            ViewModel.SelectedDrawingPosition = placement.SelectedDrawingPosition;
            ViewModel.SelectedGpsPosition = placement.SelectedGpsPosition;

            OnPropertyChanged("LocationSelected");
            OnPropertyChanged("BuildingSelected");
        }
    }
}
