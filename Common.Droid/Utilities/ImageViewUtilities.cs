/*
 * Android image helpers: tinting a drawable, choosing an accessory icon, and decoding a picture
 * file into an ImageView off the UI thread, downsampled toward a target height.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Common.Extensions;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Utilities
{
    public static class ImageViewUtilities
    {
        public static void SetTintColor(this Drawable drawable, Xamarin.Forms.Color color)
        {
            // Default means no tint, so the drawable is left unchanged.
            if (color == Xamarin.Forms.Color.Default)
                return;
            // Mutate gives this drawable its own state, so the filter does not spread to other
            // drawables loaded from the same resource. SrcIn keeps the alpha shape and replaces
            // the colour.
            drawable.Mutate().SetColorFilter(color.ToAndroid(), PorterDuff.Mode.SrcIn);
        }

        public static void SetAccessoryImage(this ImageView imageView, AccessoryType accessory)
        {
            int resource;
            switch (accessory)
            {
                case AccessoryType.Checkmark:
                    resource = Resource.Drawable.Checkmark;
                    break;
                case AccessoryType.DisclosureIndicator:
                    resource = Resource.Drawable.Chevron;
                    break;
                case AccessoryType.DetailButton:
                    resource = Resource.Drawable.DetailButton;
                    break;
                // Any other accessory hides the view, and Gone also releases its layout space.
                default:
                    imageView.Visibility = ViewStates.Gone;
                    return;
            }
            imageView.SetImageResource(resource);
            imageView.Visibility = ViewStates.Visible;
        }

        public static void SetImageBitmapFromDataCache(ImageView imageView, string path, int height, Action completed, Action<Exception> failed)
        {
            Task.Run(() =>
            {
                // The first pass reads only the bounds, and the second decodes with a sample size
                // taken from the height ratio.
                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeFile(path, options);
                if (options.OutHeight <= 0)
                    throw new ArgumentException("No picture at " + path);
                // Example: a 2000-pixel-high picture for height 300 gives InSampleSize 6, and a
                // height of 0 is treated as 1.
                options.InSampleSize = Math.Max(1, options.OutHeight / Math.Max(1, height));
                options.InJustDecodeBounds = false;
                return BitmapFactory.DecodeFile(path, options);
            }).ContinueWith(task =>
            {
                // A missing or unreadable file faults the task; failed receives the unwrapped
                // exception and is called from the continuation's thread, not the main thread.
                if (task.IsFaulted)
                {
                    failed?.Invoke(task.Exception.GetBaseException());
                    return;
                }
                // The bitmap is set and completed is called on the main thread, as Android views
                // require.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    imageView.SetImageBitmap(task.Result);
                    completed?.Invoke();
                });
            });
        }
    }
}
