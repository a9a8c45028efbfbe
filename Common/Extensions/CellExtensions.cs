using Xamarin.Forms;

namespace Common.Extensions
{
    /// <summary>
    /// The accessory a cell shows at its right end, drawn by the platform's cell renderer.
    /// </summary>
    public static class CellExtensions
    {
        public static readonly BindableProperty AccessoryProperty = BindableProperty.CreateAttached("Accessory", typeof(AccessoryType), typeof(CellExtensions), AccessoryType.None);

        public static AccessoryType GetAccessory(BindableObject cell) => (AccessoryType)cell.GetValue(AccessoryProperty);

        public static void SetAccessory(BindableObject cell, AccessoryType value) => cell.SetValue(AccessoryProperty, value);

        public static AccessoryType BoolToCheckmark(bool isChecked) => isChecked ? AccessoryType.Checkmark : AccessoryType.None;
    }
}
