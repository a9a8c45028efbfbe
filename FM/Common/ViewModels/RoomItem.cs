/*
 * Extends RoomMobile with a Checked flag that Accessory turns into a checkmark or no accessory,
 * and From builds one by copying a room.
 */
using Common.Extensions;
using FM.Service;

namespace FM.Common.ViewModels
{
    public class RoomItem : RoomMobile
    {
        public bool Checked { get; set; }

        public AccessoryType Accessory => Checked ? AccessoryType.Checkmark : AccessoryType.None;

        /// <summary>
        /// Only the properties listed in the initializer are copied from b; any RoomMobile member
        /// not listed keeps its default value.
        /// </summary>
        public static RoomItem From(RoomMobile b, bool @checked)
        {
            return new RoomItem
            {
                Name = b.Name,
                RoomName = b.RoomName,
                RoomNumber = b.RoomNumber,
                AreaText = b.AreaText,
                AssetCountText = b.AssetCountText,
                CategoryText = b.CategoryText,
                Color = b.Color,
                FloorText = b.FloorText,
                FloorMasterId = b.FloorMasterId,
                MasterID = b.MasterID,
                Checked = @checked,
                BuildingMasterId = b.BuildingMasterId
            };
        }
    }
}
