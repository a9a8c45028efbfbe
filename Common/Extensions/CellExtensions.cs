/*
 * Attaches an Accessory property to cells, defaulting to None, and maps a checked flag to a
 * checkmark accessory.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class CellExtensions
    {
        public static readonly BindableProperty AccessoryProperty = BindableProperty.CreateAttached("Accessory", typeof(AccessoryType), typeof(CellExtensions), AccessoryType.None);

        public static AccessoryType GetAccessory(BindableObject cell) => (AccessoryType)cell.GetValue(AccessoryProperty);

        public static void SetAccessory(BindableObject cell, AccessoryType value) => cell.SetValue(AccessoryProperty, value);

        /// <summary>
        /// True gives Checkmark and false gives None, for turning a selection flag into a cell
        /// accessory.
        /// </summary>
        public static AccessoryType BoolToCheckmark(bool isChecked) => isChecked ? AccessoryType.Checkmark : AccessoryType.None;
    }
}
