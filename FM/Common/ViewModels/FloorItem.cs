/*
 * A floor entry for list display: it copies a FloorInfo and adds selection state, which Accessory
 * turns into a row marker.
 */
using Common.Extensions;
using FM.Service;

namespace FM.Common.ViewModels
{
    public class FloorItem : FloorInfo
    {
        public bool Checked { get; set; }

        public bool HasChecked { get; set; }

        /// <summary>
        /// There are three states: None when the list has no selection at all, Checkmark for the
        /// selected floor, and Empty for the other floors.
        /// </summary>
        public AccessoryType Accessory
        {
            get
            {
                return HasChecked
                    ? (Checked
                        ? AccessoryType.Checkmark
                        : AccessoryType.Empty)
                    : AccessoryType.None;
            }
        }

        public static FloorItem From(FloorInfo f, bool hasChecked, bool @checked,
            double distance = double.NaN, string distanceText = "")
        {
            return new FloorItem
            {
                Name = f.Name,
                MasterID = f.MasterID,
                FloorNumber = f.FloorNumber,
                HasChecked = hasChecked,
                Checked = @checked,
                DrawingMasterIds = f.DrawingMasterIds,
                BuildingMasterId = f.BuildingMasterId,
                BIMLevelHeight = f.BIMLevelHeight,
                DrawingType = f.DrawingType,
                DefaultDrawingMasterID = f.DefaultDrawingMasterID
            };
        }
    }
}
