/*
 * Static Android helpers used by the platform code: screen density and dp conversion, display
 * rotation, colour and image-resource lookups, soft-keyboard control, copying content URIs into
 * the cache, and font styles. Each helper fetches the system service it needs from the application
 * context on every call.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using View = Android.Views.View;

namespace Common.Droid.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Scale factor of density-independent pixels; for example, 2.0 means one dp is two pixels.
        /// </summary>
        public static float PixelDensity => Application.Context.Resources.DisplayMetrics.Density;

        public static ActivityManager ActivityManager => (ActivityManager)Application.Context.GetSystemService(Context.ActivityService);

        /// <summary>
        /// Returns the same value as PixelDensity.
        /// </summary>
        public static float GetDpSize() => PixelDensity;

        /// <summary>
        /// Example: 10 dp at density 2.625 is 26.25, which rounds to 26 pixels.
        /// </summary>
        public static int PixelsFromDp(int dp) => (int)Math.Round(dp * PixelDensity);

        public static SurfaceOrientation GetDeviceOrientation()
        {
            var windowManager = (IWindowManager)Application.Context.GetSystemService(Context.WindowService);
            return windowManager.DefaultDisplay.Rotation;
        }

        public static Android.Graphics.Color XamarinColorToAndroidColor(Xamarin.Forms.Color color) => color.ToAndroid();

        public static int GetResourceIdFromImageSource(ImageSource source) =>
            source is FileImageSource file && !string.IsNullOrEmpty(file.File) ? ResourceManager.GetDrawableByName(file.File) : 0;

        public static void ShowKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
        }

        public static void HideKeyboard(View view)
        {
            // With no view given, the focused view of the current activity is used, and if there
            // is none nothing happens.
            view = view ?? CrossCurrentActivity.Current.Activity?.CurrentFocus;
            if (view == null)
                return;
            var inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        public static string CopyFileFromUri(Android.Net.Uri uri)
        {
            try
            {
                var name = System.IO.Path.GetFileName(uri.LastPathSegment);
                // Falls back to a GUID name when the URI has no usable last segment, and a cached
                // file with the same name is overwritten.
                var path = System.IO.Path.Combine(Application.Context.CacheDir.Path, string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name);
                using (var input = Application.Context.ContentResolver.OpenInputStream(uri))
                using (var output = File.Create(path))
                {
                    input.CopyTo(output);
                }
                return path;
            }
            catch (Exception e)
            {
                // Any error is reported and turned into a null return, so callers must check for
                // null.
                Common.Utilities.CalbedexUtil.ReportError(e);
                return null;
            }
        }

        public static void ApplyFontAttribute(this TextView textView, FontAttributes fontAttributes)
        {
            // Bold and Italic together map to BoldItalic, and neither flag gives Normal.
            var style = fontAttributes.HasFlag(FontAttributes.Bold)
                ? fontAttributes.HasFlag(FontAttributes.Italic) ? TypefaceStyle.BoldItalic : TypefaceStyle.Bold
                : fontAttributes.HasFlag(FontAttributes.Italic) ? TypefaceStyle.Italic : TypefaceStyle.Normal;
            // A null typeface keeps the default family and applies only the chosen style.
            textView.SetTypeface(null, style);
        }
    }
}
