/*
 * Provides Android versions of cross-platform utilities registered with the Forms dependency
 * service: connectivity, screen metrics, text measurement, hashing, clipboard, file sharing,
 * haptics and toasts. Sizes are returned in device-independent units by dividing pixels by the
 * display density.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Common.DependencyServices;
using Common.Droid.Controls;
using Plugin.Connectivity;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Application = Android.App.Application;
using Size = Xamarin.Forms.Size;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.AppUtils_Android))]
namespace Common.Droid.DependencyServices
{
    public class AppUtils_Android : IAppUtils
    {
        private static float Density => Application.Context.Resources.DisplayMetrics.Density;

        public bool IsInternetAvailable()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        public Size GetDeviceDimensions()
        {
            var metrics = Application.Context.Resources.DisplayMetrics;
            // e.g. 1080 × 2340 pixels at density 2.625 gives about 411 × 891.
            return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
        }

        public string GetDeviceModel()
        {
            return Build.Manufacturer + " " + Build.Model;
        }

        /// <summary>
        /// Always zero, whatever the argument.
        /// </summary>
        public Thickness GetSafeAreaInset(bool includeNavigationBar = true)
        {
            return new Thickness(0);
        }

        public Size MeasureTextSize(string text, double textSize)
        {
            // The font size is scaled by ScaledDensity, which includes the user's font scale, and
            // the result is divided by Density. Width is the advance from MeasureText and height
            // the tight glyph bounds; a null text measures as empty.
            var paint = new Paint { TextSize = (float)textSize * Application.Context.Resources.DisplayMetrics.ScaledDensity };
            var bounds = new Rect();
            paint.GetTextBounds(text ?? "", 0, text?.Length ?? 0, bounds);
            return new Size(paint.MeasureText(text ?? "") / Density, bounds.Height() / Density);
        }

        public string HashMD5(string text)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
            // Gives 32 lowercase hexadecimal characters from the UTF-8 bytes.
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        public void CopyToClipboard(string text)
        {
            var clipboard = (ClipboardManager)Application.Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText(text, text);
        }

        public void OpenShareSheet(string fileName, string localFilePath, bool deleteAfterSharing)
        {
            var activity = (ExtentedFormsAppCompatActivity)CrossCurrentActivity.Current.Activity;
            // The file is copied under a share folder in the cache directory, overwriting any
            // earlier copy, and exposed through the FileProvider whose authority is the package
            // name plus .fileprovider. The clip data and read-grant flag let the chosen app open
            // the URI.
            var sharedPath = System.IO.Path.Combine(Application.Context.CacheDir.Path, "share", fileName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sharedPath));
            File.Copy(localFilePath, sharedPath, true);

            var intent = new Intent(Intent.ActionSend);
            intent.SetType("application/octet-stream");
            var uri = FileProvider.GetUriForFile(activity, activity.PackageName + ".fileprovider", new Java.IO.File(sharedPath));
            intent.PutExtra(Intent.ExtraStream, uri);
            intent.SetClipData(ClipData.NewRawUri(fileName, uri));
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            // The callback given to StartActivity deletes the shared copy, and the source file too
            // when deleteAfterSharing is set.
            activity.StartActivity(Intent.CreateChooser(intent, fileName), (requestCode, resultCode, data) =>
            {
                File.Delete(sharedPath);
                if (deleteAfterSharing)
                    File.Delete(localFilePath);
            });
        }

        public void PerformHapticFeedback()
        {
            // Does nothing when there is no activity or no focused view.
            CrossCurrentActivity.Current.Activity?.CurrentFocus?.PerformHapticFeedback(FeedbackConstants.VirtualKey);
        }

        public void ShowToast(string message)
        {
            // Posts to the main thread, so it can be called from any thread.
            Device.BeginInvokeOnMainThread(() => Toast.MakeText(Application.Context, message, ToastLength.Short).Show());
        }
    }
}
