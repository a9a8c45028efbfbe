/*
 * Restyles a login entry's native text field: text aligned left and centred vertically, padding on
 * the left and right sides, and a rounded-border background drawable.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Common.Controls;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Common.Droid.Utilities;

namespace Common.Droid.CustomRenderers
{
    public class CustomLoginEntryRenderer : EntryRenderer
    {
        public CustomLoginEntryRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
                // Padding is given in dp and converted to pixels, so spacing matches across screen
                // densities; top and bottom padding are 0.
                Control.SetPadding(Utils.PixelsFromDp((int)LoginEntry.SidePadding), 0, Utils.PixelsFromDp(50), 0);
                Control.SetBackgroundResource(Resource.Drawable.entry_rounded_border);
            }
        }
    }
}
