/*
 * Scroll view with a bindable ScrollingEnabled flag, true by default; this class only stores it.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedScrollView : ScrollView
    {
        public static readonly BindableProperty ScrollingEnabledProperty = BindableProperty.Create(nameof(ScrollingEnabled), typeof(bool), typeof(ExtendedScrollView), true);

        public bool ScrollingEnabled
        {
            get => (bool)GetValue(ScrollingEnabledProperty);
            set => SetValue(ScrollingEnabledProperty, value);
        }
    }
}
