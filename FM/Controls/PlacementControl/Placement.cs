/*
 * Links a placement record's chosen building, room, asset, lot and floor objects to the inherited
 * master ID fields. It also exposes the inherited latitude/longitude pair and drawing coordinates
 * as optional 2D points. Each object setter stores the object and writes its MasterID into the
 * matching inherited field, or 0 when given null. That keeps the ID fields in step with whatever
 * was last assigned through these properties.
 */
using RalsaRo.Geometry2D;
using FM.Service;

namespace FM.Controls.PlacementControl
{
    public class Placement : PlacementMobile
    {
        /// <summary>
        /// Backing fields keep the objects themselves; only their IDs reach the inherited fields.
        /// </summary>
        private Common.Caching.Building selectedBuilding;
        private RoomMobile selectedRoom;
        private AssetMobile selectedAsset;
        private Common.Caching.Lot selectedLot;
        private FloorInfo selectedFloor;

        public Common.Caching.Building SelectedBuilding
        {
            get => selectedBuilding;
            set
            {
                selectedBuilding = value;
                // Assigning null writes 0, so clearing a building also clears the related ID
                // rather than keeping the previous one.
                RelatedBuildingMasterID = value?.MasterID ?? 0;
            }
        }
        public RoomMobile SelectedRoom
        {
            get => selectedRoom;
            set
            {
                selectedRoom = value;
                RelatedRoomMasterID = value?.MasterID ?? 0;
            }
        }
        public AssetMobile SelectedAsset
        {
            get => selectedAsset;
            set
            {
                selectedAsset = value;
                RelatedAssetMasterID = value?.MasterID ?? 0;
            }
        }
        public Common.Caching.Lot SelectedLot
        {
            get => selectedLot;
            set
            {
                selectedLot = value;
                RelatedLotMasterID = value?.MasterID ?? 0;
            }
        }
        public FloorInfo SelectedFloor
        {
            get => selectedFloor;
            set
            {
                selectedFloor = value;
                FloorMasterID = value?.MasterID ?? 0;
            }
        }

        public Double2? SelectedGpsPosition
        {
            get
            {
                // Returns null unless both coordinates are set, so a record with only a latitude
                // yields no point.
                if (Latitude == null || Longitude == null)
                    return null;
                // X carries latitude and Y carries longitude; the setter below uses the same
                // order.
                return new Double2((double)Latitude, (double)Longitude);
            }
            set
            {
                // Null clears both coordinates together, so this setter never leaves the pair half
                // set.
                if (value != null)
                {
                    Latitude = value.Value.X;
                    Longitude = value.Value.Y;
                }
                else
                {
                    Latitude = null;
                    Longitude = null;
                }
            }
        }
        public Double2? SelectedDrawingPosition
        {
            get
            {
                // Same rule for drawing coordinates: both MapX and MapY must be present, and X
                // maps to MapX.
                if (MapX == null || MapY == null)
                    return null;
                return new Double2((double)MapX, (double)MapY);
            }
            set
            {
                if (value != null)
                {
                    MapX = value.Value.X;
                    MapY = value.Value.Y;
                }
                else
                {
                    MapX = null;
                    MapY = null;
                }
            }
        }
    }
}
