/*
 * Tints the spinning drawable of each Android activity indicator with its element's Color, using a
 * shared dark green whenever that color is left at Color.Default.
 */
using Android.Content;
using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.CustomRenderers
{
    public class ActivityIndicatorColorFixRenderer : ActivityIndicatorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ActivityIndicator> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;

            var color = e.NewElement.Color;
            if (color == Color.Default)
                color = CalbedexUtil.CalbedexDarkGreenColor;

            // SrcIn replaces the drawable's colors while keeping its alpha, so only the spinner's
            // shape takes the tint.
            Control.IndeterminateDrawable.SetColorFilter(color.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
        }
    }
}
