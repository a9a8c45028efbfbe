/*
 * Editor with one extra bindable flag, ShowUnderlineAndroid, defaulting to false; this class only
 * stores it. TextMultiLineFormEntry uses this editor.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedEditor : Editor
    {
        public static readonly BindableProperty ShowUnderlineAndroidProperty = BindableProperty.Create(nameof(ShowUnderlineAndroid), typeof(bool), typeof(ExtendedEditor), false);

        public bool ShowUnderlineAndroid
        {
            get => (bool)GetValue(ShowUnderlineAndroidProperty);
            set => SetValue(ShowUnderlineAndroidProperty, value);
        }
    }
}
