// Stand-in for Android.Graphics.Bitmap and BitmapFactory of Mono.Android: they hand on to SkiaSharp (Skia is Android's own graphics library), so pictures are decoded, scaled, rotated, cropped and encoded for real.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Android.Util;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Native;

        internal Bitmap(SKBitmap native)
        {
            Native = native;
        }

        public int Width => Native.Width;
        public int Height => Native.Height;
        public int ByteCount => Native.ByteCount;

        // ARGB_8888 lies in memory as R, G, B, A bytes, as Skia's RGBA_8888 does.
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            var native = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            native.Erase(SKColors.Transparent);
            return new Bitmap(native);
        }

        /// <summary>
        /// The display metrics are dropped here, while Android uses them to set the density of the
        /// new bitmap.
        /// </summary>
        public static Bitmap CreateBitmap(DisplayMetrics display, int width, int height, Config config) => CreateBitmap(width, height, config);

        // The part (x, y, width, height) of the source, transformed by the matrix and moved to the result's top-left corner.
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var matrix = m?.Native ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(SKRect.Create(width, height));
            var result = CreateBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), Config.Argb8888);
            using (var canvas = new SKCanvas(result.Native))
            using (var image = SKImage.FromBitmap(source.Native))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(in matrix);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), Sampling(filter));
            }
            return result;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => CreateBitmap(src, 0, 0, src.Width, src.Height, Matrix.Scale((float)dstWidth / src.Width, (float)dstHeight / src.Height), filter);

        internal static SKSamplingOptions Sampling(bool filter) => filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);

        /// <summary>
        /// Config and isMutable are ignored here, so the copy is always a writable RGBA copy.
        /// Android makes an immutable copy when isMutable is false.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Native.Copy());

        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                throw new Java.Lang.IllegalArgumentException("x and y must be inside the bitmap");
            return (int)(uint)Native.GetPixel(x, y);
        }

        /// <summary>
        /// Only a ByteBuffer is accepted here, and any other buffer fails the cast. Android also
        /// takes ShortBuffer and IntBuffer.
        /// </summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst) => ((Java.Nio.ByteBuffer)dst).Put(Native.Bytes);

        public void CopyPixelsFromBuffer(Java.Nio.Buffer src)
        {
            var bytes = new byte[ByteCount];
            ((Java.Nio.ByteBuffer)src).Get(bytes);
            Marshal.Copy(bytes, 0, Native.GetPixels(), bytes.Length);
            Native.NotifyPixelsChanged();
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Native.Encode(format.Native, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            Native.Dispose();
            base.Dispose(disposing);
        }

        public sealed class Config : Java.Lang.Object
        {
            Config() { }

            /// <summary>
            /// Only ARGB_8888 is offered here. Android's Config also has others, such as RGB_565
            /// and ALPHA_8.
            /// </summary>
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat native)
            {
                Native = native;
            }

            internal SKEncodedImageFormat Native { get; }

            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPremultiplied { get; set; } = true;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(new MemoryStream(data, offset, length), null);

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => stream == null ? null : Decode(stream, opts);

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using (var stream = File.OpenRead(pathName))
                return Decode(stream, opts);
        }

        // Null when Skia can't decode the data, as Android answers; the sample size is rounded down to a power of 2, as Android does.
        static Bitmap Decode(Stream stream, Options opts)
        {
            using (var data = SKData.Create(stream))
            using (var codec = data == null ? null : SKCodec.Create(data))
            {
                if (opts != null)
                {
                    // Here these always hold the stored size, before any sampling. Android gives
                    // the sampled output size when InJustDecodeBounds is false.
                    opts.OutWidth = codec?.Info.Width ?? -1;
                    opts.OutHeight = codec?.Info.Height ?? -1;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                if (codec == null)
                    return null;
                var native = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, opts?.InPremultiplied == false ? SKAlphaType.Unpremul : SKAlphaType.Premul));
                if (native == null)
                    return null;
                var bitmap = new Bitmap(native);
                int sampleSize = 1;
                while (sampleSize * 2 <= (opts?.InSampleSize ?? 1))
                    sampleSize *= 2;
                if (sampleSize == 1)
                    return bitmap;
                using (bitmap)
                    return Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, bitmap.Width / sampleSize), Math.Max(1, bitmap.Height / sampleSize), true);
            }
        }
    }
}
