/*
 * Attaches a tint colour and a rotate flag to any bindable object through extension getters and
 * setters, with Color.Default and false as defaults.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class ImageExtensions
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(ImageExtensions), Color.Default);

        /// <summary>
        /// Rotate stays false on every object until SetRotate is called, and the getters return
        /// these defaults for objects never set.
        /// </summary>
        public static readonly BindableProperty RotateProperty = BindableProperty.CreateAttached("Rotate", typeof(bool), typeof(ImageExtensions), false);

        public static Color GetTintColor(this BindableObject view) => (Color)view.GetValue(TintColorProperty);

        public static void SetTintColor(this BindableObject view, Color value) => view.SetValue(TintColorProperty, value);

        public static bool GetRotate(this BindableObject view) => (bool)view.GetValue(RotateProperty);

        public static void SetRotate(this BindableObject view, bool value) => view.SetValue(RotateProperty, value);
    }
}
