/*
 * Creates, scales, orients and exports photo files. CreatePhotoFile assigns temporary paths and
 * writes the original either scaled down or at full quality. It reads the original's bytes back
 * from disk and always writes a JPEG thumbnail. Both scaling paths go through ScaleDown, and the
 * compress format follows each path's extension.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Common.Models;
using Common.Utilities;
using Plugin.CurrentActivity;
using Environment = Android.OS.Environment;
using Path = System.IO.Path;

namespace Common.Droid.Controls
{
    public static class PhotoUtils
    {
        private const int ThumbnailSideLength = 256;

        public static PhotoFile CreatePhotoFile(Bitmap bitmap, FileType fileType, bool resize = false)
        {
            // The original and edited paths share the source type's extension; the thumbnail is
            // always .jpg to match SaveThumbnailImage's JPEG output.
            var extension = fileType == FileType.Png ? ".png" : ".jpg";
            var photo = new PhotoFile
            {
                OriginalPath = DocumentFileUtilities.GetTemporaryDocumentFilePath(extension),
                EditedImagePathTemp = DocumentFileUtilities.GetTemporaryDocumentFilePath(extension),
                ThumbnailImagePathTemp = DocumentFileUtilities.GetTemporaryDocumentFilePath(".jpg"),
            };

            if (resize)
            {
                photo.FileBytes = bitmap.SaveResizedImage(photo.OriginalPath);
            }
            else
            {
                using (var stream = File.Create(photo.OriginalPath))
                {
                    // Quality 100 keeps JPEG at maximum quality; PNG is lossless and ignores it.
                    bitmap.Compress(GetCompressFormat(photo.OriginalPath), 100, stream);
                }
                photo.FileBytes = File.ReadAllBytes(photo.OriginalPath);
            }
            bitmap.SaveThumbnailImage(photo.ThumbnailImagePathTemp);

            return photo;
        }

        /// <summary>
        /// Writes a JPEG whose longer side is at most 256 pixels.
        /// </summary>
        public static void SaveThumbnailImage(this Bitmap bitmap, string path)
        {
            using (var thumbnail = ScaleDown(bitmap, ThumbnailSideLength))
            using (var stream = File.Create(path))
            {
                thumbnail.Compress(Bitmap.CompressFormat.Jpeg, PhotoFileConfiguration.JpegCompression_Android, stream);
            }
        }

        public static byte[] SaveResizedImage(this Bitmap bitmap, string path)
        {
            var resized = ScaleDown(bitmap, PhotoFileConfiguration.QuadraticPhotoSideLength);
            // Disposes the scaled copy only when it is a different object from the input, so the
            // caller's bitmap stays usable.
            using (resized == bitmap ? null : resized)
            using (var stream = File.Create(path))
            {
                resized.Compress(GetCompressFormat(path), PhotoFileConfiguration.JpegCompression_Android, stream);
            }
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Builds a rotation from the EXIF orientation tag; a missing or unparsable tag parses as 0
        /// and, like the mirrored orientations, yields the identity matrix.
        /// </summary>
        public static Matrix GetMatrix(Android.Net.Uri uri)
        {
            var matrix = new Matrix();
            using (var stream = Application.Context.ContentResolver.OpenInputStream(uri))
            {
                int.TryParse(new ExifInterface(stream).GetAttribute(ExifInterface.TagOrientation), out var orientation);
                switch (orientation)
                {
                    case ExifInterface.OrientationRotate90:
                        matrix.PostRotate(90);
                        break;
                    case ExifInterface.OrientationRotate180:
                        matrix.PostRotate(180);
                        break;
                    case ExifInterface.OrientationRotate270:
                        matrix.PostRotate(270);
                        break;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Copies the image into a fixed subfolder of the public Pictures directory under a name
        /// timestamped to the millisecond, then broadcasts a media scan so galleries list it. Any
        /// exception is reported and passed to failed; either callback may be null.
        /// </summary>
        public static void SaveToAlbum(PhotoFile photo, Action saved, Action<Exception> failed)
        {
            try
            {
                var album = Path.Combine(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures).AbsolutePath, "Calbedex Field");
                Directory.CreateDirectory(album);
                var path = Path.Combine(album, "Calbedex_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(photo.ImageFilePath));
                File.Copy(photo.ImageFilePath, path);

                var scanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                scanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
                Application.Context.SendBroadcast(scanIntent);
                saved?.Invoke();
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
                failed?.Invoke(ex);
            }
        }

        private static Bitmap.CompressFormat GetCompressFormat(string path)
        {
            // Only a .png extension, in any case, gives PNG; everything else, including no
            // extension, gives JPEG.
            return Path.GetExtension(path).Equals(".png", StringComparison.OrdinalIgnoreCase) ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg;
        }

        private static Bitmap ScaleDown(Bitmap bitmap, int sideLength)
        {
            // The scale never exceeds 1, so images are never enlarged, and each side is at least 1
            // pixel; e.g. 4000×3000 with side 256 gives scale 0.064 and 256×192.
            var scale = Math.Min(1.0, (double)sideLength / Math.Max(bitmap.Width, bitmap.Height));
            return Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)), true);
        }
    }
}
