/*
 * Android implementation of the photo utilities. It builds PhotoFiles from raw image bytes, from a
 * blank transparent bitmap, or from a stacked or side-by-side composite of two screenshots. It
 * runs a multi-select gallery picker whose chosen images are decoded off the UI thread under a
 * loading popup, and it reads EXIF date and orientation tags. Ordinary picked photos are
 * downsampled, rotated and given metadata, while 360 photos are kept at full size in a temporary
 * JPEG. GetHeightMap returns an Android Bitmap as object, and GetPixelColor samples it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using Common.DependencyServices;
using Common.Droid.Controls;
using Common.Models;
using Common.Utilities;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Orientation = Common.Utilities.Orientation;
using Stream = System.IO.Stream;
using Android.OS;
using Android.Views;
using ExifLib;
using Common.Extensions;
using Android.Media;
using Image = Android.Media.Image;
using Android.Content;
using Android.App;
using static Android.Views.GestureDetector;
using Android.Database;
using FFImageLoading.Forms;
using Common.Controls;

namespace Common.Droid.DependencyServices
{
    public class PhotoUtil_Android : IPhotoUtil
    {
        /// <summary>
        /// Combines a tile-view screenshot and a cube-view screenshot into one JPEG PhotoFile; when
        /// only one is given, that image is used alone.
        /// </summary>
        public PhotoFile Create2D3DDrawingPhotoFile(byte[] tileViewScreenshotBytes, byte[] cubeViewScreenshotBytes, bool isScreenHorizontalLayout)
        {
            if (tileViewScreenshotBytes == null && cubeViewScreenshotBytes != null)
            {
                var cubeImageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(cubeViewScreenshotBytes, 0, cubeViewScreenshotBytes.Length);
                return PhotoUtils.CreatePhotoFile(cubeImageBitmap, FileType.Jpeg);
            }

            Android.Graphics.Bitmap resultBitmap = null;

            if(cubeViewScreenshotBytes == null)
            {
                resultBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(tileViewScreenshotBytes, 0, tileViewScreenshotBytes.Length);
            }
            else
            {
                var tileImageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(tileViewScreenshotBytes, 0, tileViewScreenshotBytes.Length);
                var cubeImageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(cubeViewScreenshotBytes, 0, cubeViewScreenshotBytes.Length);

                // By default the cube image is stacked below the tile image: a 1000x600 tile and
                // an 800x400 cube give a 1000x1000 result with the cube drawn at (0, 600).
                int resultImageWidth = tileImageBitmap.Width;
                int resultImageHeight = tileImageBitmap.Height + cubeImageBitmap.Height;
                float cubeImageX = 0f;
                float cubeImageY = tileImageBitmap.Height;

                // Horizontal layout places them side by side instead: the same images give an
                // 1800x600 result with the cube drawn at (1000, 0).
                if (isScreenHorizontalLayout)
                {
                    resultImageWidth = tileImageBitmap.Width + cubeImageBitmap.Width;
                    resultImageHeight = Math.Max(tileImageBitmap.Height, cubeImageBitmap.Height);
                    cubeImageX = tileImageBitmap.Width;
                    cubeImageY = 0f;
                }

                // Blank bitmap sized to hold both images; any area neither image covers, such as
                // beside the shorter image in horizontal layout, keeps its initial transparent
                // pixels.
                resultBitmap = Android.Graphics.Bitmap.CreateBitmap(Android.App.Application.Context.Resources.DisplayMetrics, resultImageWidth, resultImageHeight, Android.Graphics.Bitmap.Config.Argb8888);

                var canvas = new Android.Graphics.Canvas(resultBitmap);
                canvas.DrawBitmap(tileImageBitmap, 0, 0, null);
                canvas.DrawBitmap(cubeImageBitmap, cubeImageX, cubeImageY, null);
            }

            return PhotoUtils.CreatePhotoFile(resultBitmap, FileType.Jpeg);
        }

        public PhotoFile CreateTransparentPhotoFile(int width, int height)
        {
            // A freshly created ARGB_8888 bitmap has all pixels transparent, and PNG keeps that
            // alpha where JPEG would not.
            var transparentBitmap = Android.Graphics.Bitmap.CreateBitmap(Android.App.Application.Context.Resources.DisplayMetrics, width, height, Android.Graphics.Bitmap.Config.Argb8888);
            return Common.Droid.Controls.PhotoUtils.CreatePhotoFile(transparentBitmap, FileType.Png);
        }

        public PhotoFile CreatePhotoFile(byte[] imageBytes, FileType imageFormat = FileType.Jpeg)
        {
            var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);

            // DecodeByteArray gives null for bytes it cannot decode, so callers get null instead
            // of a PhotoFile.
            if (bitmap == null)
                return null;

            var photoFile = Droid.Controls.PhotoUtils.CreatePhotoFile(bitmap, imageFormat);

            return photoFile;
        }

        public void ShowPhotoPicker(Action<List<PhotoFile>> completeHandler)
        {
            ShowPhotoPickerInternal(photoUriList =>
           {
               var photoFiles = new List<PhotoFile>();
               foreach (var photoUri in photoUriList)
               {
                   // URIs that fail to load give null and are left out, so the list can be shorter
                   // than the selection.
                   var pf = GetPhotoFromUri(photoUri);
                   if (pf != null)
                   {
                       photoFiles.Add(pf);
                   }
               }

               // This lambda runs on the picker's background thread, so the handler is posted back
               // to the main thread.
               Device.BeginInvokeOnMainThread(() =>
               {
                   completeHandler(photoFiles);
               });
           });
        }

        public void Show360PhotoPicker(Action<List<Photo360>> completeHandler)
        {
            ShowPhotoPickerInternal(photoUriList =>
            {
                var photos = new List<Photo360>();
                foreach (var photoUri in photoUriList)
                {
                    var pf = GetPhoto360FromUri(photoUri);
                    if (pf != null)
                    {
                        photos.Add(pf);
                    }
                }

                // Forces a collection after the full-size 360 bitmaps have been decoded and
                // written out, before the handler runs.
                GC.Collect();
                Device.BeginInvokeOnMainThread(() =>
                {
                    completeHandler(photos);
                });
            });
        }

        private void ShowPhotoPickerInternal(Action<List<Android.Net.Uri>> completeHandler)
        {
            try
            {
                var intent = new Intent(Intent.ActionPick);
                intent.SetType("image/*");
                // Allows several images, which may come back in ClipData rather than in Data.
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                intent.SetAction(Intent.ActionGetContent);

                // The main page is captured now, so the popups are pushed and popped on that same
                // page after the picker returns.
                var page = Xamarin.Forms.Application.Current.MainPage;

                var activity = CrossCurrentActivity.Current.Activity as ExtentedFormsAppCompatActivity;
                activity.StartActivity(intent, async (requestCode, resultCode, intent) =>
                {
                    // A null result intent, as on a cancel, skips both the popup and the handler.
                    if (intent != null)
                    {
                        //We're using a delay to avoid overlapping animations
                        await Task.Delay(500);
                        await page.Navigation.PushPopupAsyncFixed(new Common.Views.Popups.LoadingPopup(L.T("Loading") + "..."));

                        // URI collection and the handler's decoding run off the UI thread while
                        // the popup shows; the popups are removed only after both finish.
                        await Task.Run(() =>
                        {
                            var clipData = intent.ClipData;
                            var uris = new List<Android.Net.Uri>();

                            if (intent.Data != null)
                            {
                                uris.Add(intent.Data);
                            }
                            else if (clipData != null)
                            {
                                for (var i = 0; i < clipData.ItemCount; i++)
                                {
                                    var uriData = clipData.GetItemAt(i);
                                    uris.Add(uriData.Uri);
                                }
                            }

                            // The handler is called only when at least one URI came back.
                            if (uris.Any())
                            {
                                completeHandler(uris);
                            }
                        });

                        await page.Navigation.PopAllPopupAsyncFixed();
                    }
                });
            }
            catch (Android.Content.ActivityNotFoundException e)
            {
                // ActivityNotFoundException means no app can handle the pick intent; it is
                // reported and nothing else happens.
                e.ReportError();
            }
        }

        private static PhotoFile GetPhotoFromUri(Android.Net.Uri uri)
        {
            try
            {
                Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
                // The first pass reads only the image's dimensions, without allocating pixels.
                options.InJustDecodeBounds = true;
                Android.Graphics.BitmapFactory.DecodeStream(Android.App.Application.Context.ContentResolver.OpenInputStream(uri), null, options);

                int sampleSize = 1;
                // Images larger than the configured side length are downsampled by their shorter
                // side divided by that length. If the length were 1000, a 4000x3000 photo would
                // give 3000 / 1000 = 3, which the decoder rounds down to a power of two, 2,
                // yielding 2000x1500. A result of 0, when only the longer side is too big, is
                // treated as 1.
                if (options.OutHeight > PhotoFileConfiguration.QuadraticPhotoSideLength 
                    || options.OutWidth > PhotoFileConfiguration.QuadraticPhotoSideLength)
                {
                    sampleSize = options.OutWidth > options.OutHeight
                                    ? options.OutHeight / PhotoFileConfiguration.QuadraticPhotoSideLength
                                    : options.OutWidth / PhotoFileConfiguration.QuadraticPhotoSideLength;
                }

                options.InSampleSize = sampleSize;
                options.InJustDecodeBounds = false;
                // Each read opens a new input stream, because the previous one has already been
                // consumed.
                var photoBitmap = Android.Graphics.BitmapFactory.DecodeStream(Android.App.Application.Context.ContentResolver.OpenInputStream(uri), null, options);
                // Applies the matrix that PhotoUtils.GetMatrix returns for this URI, with
                // filtering, producing a new bitmap.
                photoBitmap = Android.Graphics.Bitmap.CreateBitmap(photoBitmap, 0, 0, photoBitmap.Width,
                                                                   photoBitmap.Height, Common.Droid.Controls.PhotoUtils.GetMatrix(uri), true);

                var photoFile = Common.Droid.Controls.PhotoUtils.CreatePhotoFile(photoBitmap, FileType.Jpeg, true);
                // Metadata comes from a third stream over the original content, not from the
                // re-encoded bitmap.
                photoFile.Metadata = DependencyServiceFactory.PhotoUtil.GetMetadata(Android.App.Application.Context.ContentResolver.OpenInputStream(uri));

                return photoFile;
            }
            catch (Exception e)
            {
                e.ReportError();
                return null;
            }
        }

        private static Photo360 GetPhoto360FromUri(Android.Net.Uri uri)
        {
            try
            {
                // 360 photos are decoded at full resolution with no sampling, then saved as a JPEG
                // at a temporary path that the Photo360 refers to.
                var photoBitmap = Android.Graphics.BitmapFactory.DecodeStream(Android.App.Application.Context.ContentResolver.OpenInputStream(uri));
                photoBitmap = Android.Graphics.Bitmap.CreateBitmap(photoBitmap, 0, 0, photoBitmap.Width,
                                                                   photoBitmap.Height, Common.Droid.Controls.PhotoUtils.GetMatrix(uri), true);

                string path = DocumentFileUtilities.GetTemporaryDocumentFilePath(".jpg");
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    photoBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, PhotoFileConfiguration.JpegCompression_Android, stream);
                }

                var metadata = DependencyServiceFactory.PhotoUtil.GetMetadata(Android.App.Application.Context.ContentResolver.OpenInputStream(uri));
                // GetMetadata always adds a DateTimeOriginal entry, so this takes its value, which
                // is then converted to a UTC DateTime.
                var capturedAt = metadata.FirstOrDefault(x => x.Key == "DateTimeOriginal").Value;

                return new Photo360(path, capturedAt.ConvertExifDateTimeToDateTimeUTC());
            }
            catch (Exception e)
            {
                e.ReportError();
                return null;
            }
        }

        /// <summary>
        /// Reads the DateTime, DateTimeOriginal and Orientation EXIF tags from the stream and
        /// returns them as three pairs in that order, with both dates passed through
        /// ConvertExifDateTimeToCalbedexDateTimeStringUTC.
        /// </summary>
        public List<KeyValuePair<string, string>> GetMetadata(Stream photoStream)
        {
            string dateTimeExif, dateTimeOriginalExif, orientationExif;

            // ExifInterface can read from a stream only on Android 7.0 (API 24) and later; older
            // versions use ExifLib's JPEG reader instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                ExifInterface exif = new ExifInterface(photoStream);
                dateTimeExif = exif.GetAttribute("DateTime").ConvertExifDateTimeToCalbedexDateTimeStringUTC();
                dateTimeOriginalExif = exif.GetAttribute("DateTimeOriginal").ConvertExifDateTimeToCalbedexDateTimeStringUTC();
                orientationExif = exif.GetAttribute("Orientation");
            }
            else
            {
                JpegInfo exif = ExifReader.ReadJpeg(photoStream);
                dateTimeExif = exif.DateTime.ConvertExifDateTimeToCalbedexDateTimeStringUTC();
                dateTimeOriginalExif = exif.DateTimeOriginal.ConvertExifDateTimeToCalbedexDateTimeStringUTC();
                orientationExif = exif.Orientation.ToString();
            }

            var metadataList = new List<KeyValuePair<string, string>>();
            metadataList.Add(new KeyValuePair<string, string>("DateTime", dateTimeExif));
            metadataList.Add(new KeyValuePair<string, string>("DateTimeOriginal", dateTimeOriginalExif));
            metadataList.Add(new KeyValuePair<string, string>("Orientation", orientationExif));

            return metadataList;
        }

        /// <summary>
        /// Both permission checks always report true on Android.
        /// </summary>
        public Task<bool> HasCameraPermission()
        {
            return Task.Run(() => { return true; });
        }

        public Task<bool> HasPhotoGalleryPermission()
        {
            return Task.Run(() => { return true; });
        }

        /// <summary>
        /// Always throws on Android.
        /// </summary>
        public string GetApplicationSettingsURL()
        {
            throw new NotSupportedException();
        }

        public string GetImagePath(byte[] bytes)
        {
            // Writes the bytes as a quality-100 JPEG in the Personal folder, named from the local
            // time stamp plus the first six characters of a new GUID, and returns the full path.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string filename = Path.Combine(path, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Guid.NewGuid().ToString().Substring(0, 6) + ".jpg");
            var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                return filename;
            }
        }

        public bool IsCameraAvailableForDevice()
        {
            // Checks whether the device declares the android.hardware.camera system feature.
            return Android.App.Application.Context.PackageManager.HasSystemFeature("android.hardware.camera");
        }

        public Color GetPixelColor(object heightBitmap, int x, int y)
        {
            // heightBitmap must be the Android Bitmap returned by GetHeightMap; any other type
            // makes the cast throw.
            var bitmap = (Android.Graphics.Bitmap)heightBitmap;
            // GetPixel returns a packed ARGB int. For 0x80FF0000 the shifts and masks give alpha
            // 128, red 255, green 0 and blue 0, and the masks also strip the sign bits that a
            // negative value carries after shifting.
            var pixelColor = bitmap.GetPixel(x, y);

            // get the rgba values in byte form
            int alpha = (pixelColor >> 24) & 255;   //0-255
            int red = (pixelColor >> 16) & 255;     //0-255
            int green = (pixelColor >> 8) & 255;    //0-255
            int blue = (pixelColor >> 0) & 255;     //0-255

            Color color = Color.FromRgba(red, green, blue, alpha);
            return color;
        }

        public object GetHeightMap(string filePath)
        {
            // Decodes the file with default options and returns it typed as object, ready to pass
            // to GetPixelColor.
            return Android.Graphics.BitmapFactory.DecodeFile(filePath, new Android.Graphics.BitmapFactory.Options());
        }
    }
}
