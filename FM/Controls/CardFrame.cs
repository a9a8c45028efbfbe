/*
 * A Frame styled as a card, with shadow, border color, corner radius, margin and padding chosen by
 * whether the app runs on Android or another platform.
 */
using Xamarin.Forms;

namespace FM.Controls
{
    public class CardFrame : Frame
    {
        /// <summary>
        /// Chains to the parameterless constructor so the platform styling is applied before the
        /// content is set.
        /// </summary>
        public CardFrame(View content) : this() { this.Content = content; }
        public CardFrame()
        {
            base.HasShadow = Device.RuntimePlatform == Device.Android;
            base.BorderColor = Device.RuntimePlatform == Device.Android ? Color.White : Color.LightGray;
            base.CornerRadius = (Device.RuntimePlatform == Device.Android) ? 2 : 0;
            base.Margin = (Device.RuntimePlatform == Device.Android) ? new Thickness(10, 10, 10, 0) : new Thickness(-2, 20, -2, 0);
            base.Padding = (Device.RuntimePlatform == Device.Android) ? new Thickness(5) : new Thickness(7, 5, 7, 5);
        }
    }
}
