using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A scroll view whose scrolling can be switched off.</summary>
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
