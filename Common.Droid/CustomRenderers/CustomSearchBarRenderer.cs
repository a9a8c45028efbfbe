/*
 * Adjusts the native search bar: on API level 24 (BuildVersionCodes.N) it fixes the height request
 * at 48. It also removes the inner search plate's background and gives the whole control a
 * bottom-line background instead.
 */
using Android.Content;
using Android.Graphics;
using AndroidX.Core.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.CustomRenderers
{
    public class CustomSearchBarRenderer : SearchBarRenderer
    {
        public CustomSearchBarRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.N)
            {
                e.NewElement.HeightRequest = 48;
            }

            // GetIdentifier returns 0 when the platform has no such id, so the restyle is skipped
            // in that case.
            int identifier = this.Resources.GetIdentifier("android:id/search_plate", null, null);
            if (identifier > 0)
            {
                var textView = Control.FindViewById(identifier);
                textView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                Control.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.bottom_line_background));
            }
        }
    }
}
