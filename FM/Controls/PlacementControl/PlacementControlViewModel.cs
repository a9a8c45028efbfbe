/*
 * Holds the selection state behind a placement control: chosen building, room, floor, drawing
 * position, GPS position, lot and asset, plus display strings and visibility flags derived from
 * them. Each setter ignores an equal value and otherwise raises change notifications for every
 * derived text or flag that reads it, so a bound view refreshes those too. The four commands do no
 * work themselves; they invoke the matching public EventHandler field, which the owning view must
 * set to react. None of these selection setters write to the Placement object the view model
 * holds.
 */
using Common.Utilities;
using System;
using System.Windows.Input;
using Common.ViewModels;
using Xamarin.Forms;
using FM.Common.Caching;
using RalsaRo.Geometry2D;
using FM.Common.Helpers;
using FM.Database;
using FM.Service;

namespace FM.Controls.PlacementControl
{
    public class PlacementControlViewModel : ViewModelBase
    {
        public ICommand SelectBuildingCommand
        {
            get => selectBuildingCommand;
            set
            {
                // Object.Equals makes reassigning the same command a no-op, so no notification is
                // raised.
                if (Object.Equals(selectBuildingCommand, value))
                    return;
                selectBuildingCommand = value;
                OnPropertyChanged("SelectBuildingCommand");
            }
        }
        public ICommand SelectRoomCommand
        {
            get => selectRoomCommand;
            set
            {
                if (Object.Equals(selectRoomCommand, value))
                    return;
                selectRoomCommand = value;
                OnPropertyChanged("SelectRoomCommand");
            }
        }
        public ICommand ClearRoomCommand
        {
            get => clearRoomCommand;
            set
            {
                if (Object.Equals(clearRoomCommand, value))
                    return;
                clearRoomCommand = value;
                OnPropertyChanged("ClearRoomCommand");
            }
        }
        public ICommand SelectDrawingPositionCommand
        {
            get => selectDrawingPositionCommand;
            set
            {
                if (Object.Equals(selectDrawingPositionCommand, value))
                    return;
                selectDrawingPositionCommand = value;
                OnPropertyChanged("SelectDrawingPositionCommand");
            }
        }
        /// <summary>
        /// Empty strings instead of null keep bound labels blank when no building is chosen.
        /// </summary>
        public string SelectedBuildingText => SelectedBuilding?.NameAndAlternativeName ?? "";
        public string SelectedBuildingSecondaryText => SelectedBuilding?.Detail ?? "";
        /// <summary>
        /// The lot name is shown only while no GPS position is set. Once the view model has a GPS
        /// position, the text is the formatted position taken from Placement.SelectedGpsPosition;
        /// with neither set it is empty.
        /// </summary>
        public string SelectedLocationText => (SelectedLot != null && SelectedGpsPosition == null)
            ? SelectedLot.Name ?? "" : SelectedGpsPosition != null ? FMUtilities.GetPositionString(Placement.SelectedGpsPosition) : "";
        /// <summary>
        /// Lot name regardless of GPS, so when ShowLocationDetails is true the position appears in
        /// SelectedLocationText and the lot here.
        /// </summary>
        public string SelectedLocationDetailText => (SelectedLot != null) ? SelectedLot.Name ?? "" : "";
        /// <summary>
        /// Room name plus the category suffix, e.g. name Office 12 and category Kitchen give Office
        /// 12 (Kitchen); an empty category adds nothing.
        /// </summary>
        public string SelectedRoomText => SelectedRoom == null ? "" : SelectedRoom?.Name + SelectedRoomCategory;
        public string SelectedRoomCategory => !string.IsNullOrEmpty(SelectedRoom?.CategoryText) ? " (" + SelectedRoom?.CategoryText + ")" : "";
        /// <summary>
        /// With a drawing position set, the floor name gets a localized suffix, e.g. Floor 2
        /// (Placed on drawing) before translation. With no floor selected, the name part is empty
        /// and only the suffix remains.
        /// </summary>
        public string SelectedFloorText => SelectedDrawingPosition == null ? SelectedFloor?.Name ?? "" : SelectedFloor?.Name + " (" + L.T("Placed on drawing") + ")";

        public Placement Placement
        {
            get => placement;
            set
            {
                if (Object.Equals(placement, value))
                    return;
                placement = value;
                // SelectedLocationText is raised here because it reads the Placement's GPS
                // position.
                OnPropertyChanged("SelectedLocationText");
                OnPropertyChanged("Placement");
            }
        }
        public Building SelectedBuilding
        {
            get => selectedBuilding;
            set
            {
                if (Object.Equals(selectedBuilding, value))
                    return;
                // The building drives most visibility flags, so all of them are re-raised; a new
                // building does not clear the selected room or position.
                selectedBuilding = value;
                OnPropertyChanged("SelectedBuildingText");
                OnPropertyChanged("SelectedBuildingSecondaryText");
                OnPropertyChanged("BuildingSelected");
                OnPropertyChanged("ShowPositionSelection");
                OnPropertyChanged("ShowRoomSelection");
                OnPropertyChanged("ShowPositionSelectionWide");
                OnPropertyChanged("ShowBuildingSelection");
                OnPropertyChanged("ShowRoomSelectionSmall");
                OnPropertyChanged("SelectedBuilding");
            }
        }
        public RoomMobile SelectedRoom
        {
            get => selectedRoom;
            set
            {
                if (Object.Equals(selectedRoom, value))
                    return;
                // A room and a drawing position both hide the room and position pickers, so this
                // setter and the drawing-position setter re-raise the same flags.
                selectedRoom = value;
                OnPropertyChanged("SelectedRoomText");
                OnPropertyChanged("SelectedRoomCategory");
                OnPropertyChanged("RoomOrDrawingPositionSelected");
                OnPropertyChanged("ShowPositionSelectionWide");
                OnPropertyChanged("RoomSelected");
                OnPropertyChanged("ShowPositionSelection");
                OnPropertyChanged("ShowRoomSelection");
                OnPropertyChanged("ShowRoomSelectionSmall");
                OnPropertyChanged("SelectedRoom");
            }
        }
        public Double2? SelectedDrawingPosition
        {
            get => selectedDrawingPosition;
            set
            {
                // Nullable.Equals compares the wrapped points, so assigning an equal position
                // raises nothing.
                if (Nullable.Equals(selectedDrawingPosition, value))
                    return;
                selectedDrawingPosition = value;
                OnPropertyChanged("SelectedFloorText");
                OnPropertyChanged("RoomOrDrawingPositionSelected");
                OnPropertyChanged("ShowPositionSelectionWide");
                OnPropertyChanged("ShowPositionSelection");
                OnPropertyChanged("ShowRoomSelection");
                OnPropertyChanged("ShowRoomSelectionSmall");
                OnPropertyChanged("SelectedDrawingPosition");
            }
        }
        public int DrawingMasterID
        {
            get => drawingMasterID;
            set
            {
                // DrawingMasterID and FloorMasterID notify only themselves; no derived property in
                // this class reads them.
                if (drawingMasterID == value)
                    return;
                drawingMasterID = value;
                OnPropertyChanged("DrawingMasterID");
            }
        }
        public int FloorMasterID
        {
            get => floorMasterID;
            set
            {
                if (floorMasterID == value)
                    return;
                floorMasterID = value;
                OnPropertyChanged("FloorMasterID");
            }
        }

        public FloorInfo SelectedFloor
        {
            get => selectedFloor;
            set
            {
                if (Object.Equals(selectedFloor, value))
                    return;
                selectedFloor = value;
                OnPropertyChanged("SelectedFloorText");
                OnPropertyChanged("SelectedFloor");
            }
        }
        public Double2? SelectedGpsPosition
        {
            get => selectedGpsPosition;
            set
            {

                // GPS position and lot both feed the location text and the two location flags, so
                // both setters raise the same set.
                if (Nullable.Equals(selectedGpsPosition, value))
                    return;
                selectedGpsPosition = value;
                OnPropertyChanged("SelectedLocationText");
                OnPropertyChanged("LocationSelected");
                OnPropertyChanged("ShowLocationDetails");
                OnPropertyChanged("SelectedGpsPosition");
            }
        }
        public Lot SelectedLot
        {
            get => selectedLot;
            set
            {
                if (Object.Equals(selectedLot, value))
                    return;
                selectedLot = value;
                OnPropertyChanged("SelectedLocationText");
                OnPropertyChanged("SelectedLocationDetailText");
                OnPropertyChanged("LocationSelected");
                OnPropertyChanged("ShowLocationDetails");
                OnPropertyChanged("SelectedLot");
            }
        }
        public AssetMobile SelectedAsset
        {
            get => selectedAsset;
            set
            {
                if (Object.Equals(selectedAsset, value))
                    return;
                selectedAsset = value;
                // The asset feeds no derived property, so only its own name is raised.
                OnPropertyChanged("SelectedAsset");
            }
        }
        public bool RoomOrDrawingPositionSelected => SelectedDrawingPosition != null || SelectedRoom != null;
        public bool LocationSelected => SelectedGpsPosition != null || SelectedLot != null;
        /// <summary>
        /// Details show only when both a GPS position and a lot exist; either alone only sets
        /// LocationSelected.
        /// </summary>
        public bool ShowLocationDetails => SelectedGpsPosition != null && SelectedLot != null;
        public bool BuildingSelected => SelectedBuilding != null;
        public bool RoomSelected => SelectedRoom != null;
        public bool ShowBuildingSelection => SelectedBuilding == null;
        /// <summary>
        /// The position picker appears once a building is chosen and neither a room nor a drawing
        /// position is set. In help desk mode it appears only when Settings.ShowFloorPlans is on.
        /// </summary>
        public bool ShowPositionSelection => SelectedRoom == null && SelectedDrawingPosition == null && (!WS.IsHelpDesk || Settings.ShowFloorPlans) && BuildingSelected;
        /// <summary>
        /// The wide position layout is used when the small room picker is hidden, e.g. a selected
        /// building without rooms and nothing placed yet.
        /// </summary>
        public bool ShowPositionSelectionWide => !this.ShowRoomSelectionSmall && !RoomOrDrawingPositionSelected && BuildingSelected;
        /// <summary>
        /// The full room picker shows only while the position picker is hidden, so the two never
        /// show at once. For example, help desk mode with floor plans off and a building with rooms
        /// shows it.
        /// </summary>
        public bool ShowRoomSelection => SelectedRoom == null && SelectedDrawingPosition == null && (SelectedBuilding?.ContainsRooms ?? false) && !ShowPositionSelection;
        /// <summary>
        /// Compact room picker shown alongside the position picker; unlike ShowRoomSelection it
        /// ignores ShowPositionSelection. Example: a building with rooms outside help desk mode
        /// shows this and the narrow position picker.
        /// </summary>
        public bool ShowRoomSelectionSmall => SelectedRoom == null && SelectedDrawingPosition == null && (SelectedBuilding?.ContainsRooms ?? false);
        /// <summary>
        /// Starts as a fresh Placement, so SelectedLocationText can read
        /// Placement.SelectedGpsPosition before any Placement is assigned.
        /// </summary>
        Placement placement = new Placement();
        private ICommand selectBuildingCommand;
        private ICommand selectRoomCommand;
        private ICommand clearRoomCommand;
        private ICommand selectDrawingPositionCommand;
        /// <summary>
        /// Handlers are plain public fields set by the owner; while one is null its command does
        /// nothing.
        /// </summary>
        public EventHandler SelectBuildingHandler;
        public EventHandler SelectRoomHandler;
        public EventHandler ClearRoomHandler;
        public EventHandler SelectDrawingPositionHandler;
        private Building selectedBuilding;
        private RoomMobile selectedRoom;
        private Double2? selectedDrawingPosition;
        private int drawingMasterID;
        private int floorMasterID;
        private FloorInfo selectedFloor;
        private Double2? selectedGpsPosition;
        private Lot selectedLot;
        private AssetMobile selectedAsset;

        public PlacementControlViewModel()
        {
            // Each command raises its handler with this view model as sender and null event args.
            SelectBuildingCommand = new Command(() =>
            {
                SelectBuildingHandler?.Invoke(this, null);
            });
            SelectRoomCommand = new Command(() =>
            {
                SelectRoomHandler?.Invoke(this, null);
            });
            ClearRoomCommand = new Command(() =>
            {
                ClearRoomHandler?.Invoke(this, null);
            });
            SelectDrawingPositionCommand = new Command(() =>
            {
                SelectDrawingPositionHandler?.Invoke(this, null);
            });
        }
    }
}
