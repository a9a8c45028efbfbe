// Stand-in for Android.Graphics.Bitmap and BitmapFactory of Mono.Android: a bitmap keeps its size, the pixels set into it and the encoded picture it was decoded from; decoding reads only the size from the file's header.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Util;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        int[] pixels;
        readonly Config config;

        /// <summary>The encoded picture this bitmap shows (it follows the bitmap through copies, crops and scaling; drawing is not rendered).</summary>
        byte[] picture;

        internal Bitmap(int width, int height, Config config, byte[] picture)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            Width = width;
            Height = height;
            this.config = config;
            this.picture = picture;
        }

        public int Width { get; }
        public int Height { get; }
        public Config GetConfig() => config;
        public int ByteCount => Width * Height * 4;
        public bool IsRecycled { get; private set; }

        int[] Pixels => pixels ??= new int[Width * Height];

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config, null);

        public static Bitmap CreateBitmap(DisplayMetrics display, int width, int height, Config config) => CreateBitmap(width, height, config);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var rect = new RectF(0, 0, width, height);
            m?.MapRect(rect);
            return new Bitmap((int)Math.Round(rect.Width()), (int)Math.Round(rect.Height()), source.config, source.picture);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.config, src.picture);

        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, config, picture) { pixels = (int[])pixels?.Clone() };

        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                throw new Java.Lang.IllegalArgumentException("x and y must be inside the bitmap");
            return pixels?[y * Width + x] ?? 0;
        }

        public void SetPixel(int x, int y, int color)
        {
            Pixels[y * Width + x] = color;
            picture = null;
        }

        public void EraseColor(int color)
        {
            Array.Fill(Pixels, color);
            picture = null;
        }

        /// <summary>RGBA bytes, as Android lays out ARGB_8888 pixels in memory.</summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            var bytes = new byte[ByteCount];
            for (int i = 0; i < Width * Height; i++)
            {
                var c = pixels?[i] ?? 0;
                bytes[i * 4] = (byte)(c >> 16);
                bytes[i * 4 + 1] = (byte)(c >> 8);
                bytes[i * 4 + 2] = (byte)c;
                bytes[i * 4 + 3] = (byte)(c >> 24);
            }
            ((Java.Nio.ByteBuffer)dst).Put(bytes);
        }

        public void CopyPixelsFromBuffer(Java.Nio.Buffer src)
        {
            var bytes = new byte[ByteCount];
            ((Java.Nio.ByteBuffer)src).Get(bytes);
            for (int i = 0; i < Width * Height; i++)
                Pixels[i] = bytes[i * 4 + 3] << 24 | bytes[i * 4] << 16 | bytes[i * 4 + 1] << 8 | bytes[i * 4 + 2];
            picture = null;
        }

        /// <summary>Writes the picture the bitmap was decoded from, or else its pixels as a PNG.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled)
                throw new Java.Lang.IllegalStateException("Can't compress a recycled bitmap");
            var bytes = picture ?? Png.Encode(Width, Height, pixels ?? new int[Width * Height]);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        public void Recycle()
        {
            IsRecycled = true;
            pixels = null;
        }

        public sealed class Config : Java.Lang.Object
        {
            Config() { }

            public static Config Alpha8 { get; } = new Config();
            public static Config Argb4444 { get; } = new Config();
            public static Config Argb8888 { get; } = new Config();
            public static Config Rgb565 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat() { }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
            public static CompressFormat Png { get; } = new CompressFormat();
            public static CompressFormat Webp { get; } = new CompressFormat();
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPremultiplied { get; set; } = true;
            public bool InMutable { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) => Decode(data.Skip(offset).Take(length).ToArray(), opts);

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (stream == null)
                return null;
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return Decode(memory.ToArray(), opts);
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;

        /// <summary>Null when the data is no PNG, JPEG, GIF or BMP picture, as Android answers for data it can't decode.</summary>
        static Bitmap Decode(byte[] data, Options opts)
        {
            var (width, height, mime) = Header(data);
            if (opts != null)
            {
                opts.OutWidth = width == 0 ? -1 : width;
                opts.OutHeight = height == 0 ? -1 : height;
                opts.OutMimeType = mime;
                if (opts.InJustDecodeBounds)
                    return null;
                if (opts.InSampleSize > 1)
                {
                    width /= opts.InSampleSize;
                    height /= opts.InSampleSize;
                }
            }
            return width > 0 && height > 0 ? new Bitmap(width, height, opts?.InPreferredConfig ?? Bitmap.Config.Argb8888, data) : null;
        }

        static (int width, int height, string mime) Header(byte[] d)
        {
            int Be16(int i) => d[i] << 8 | d[i + 1];
            int Be32(int i) => Be16(i) << 16 | Be16(i + 2);
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return (Be32(16), Be32(20), "image/png");
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return (d[6] | d[7] << 8, d[8] | d[9] << 8, "image/gif");
            if (d.Length > 26 && d[0] == 'B' && d[1] == 'M')
                return (BitConverter.ToInt32(d, 18), Math.Abs(BitConverter.ToInt32(d, 22)), "image/bmp");
            if (d.Length > 4 && d[0] == 0xff && d[1] == 0xd8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xff)
                        break;
                    int marker = d[i + 1];
                    if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
                        return (Be16(i + 7), Be16(i + 5), "image/jpeg");
                    i += 2 + Be16(i + 2);
                }
            }
            return (0, 0, null);
        }
    }

    /// <summary>Writes ARGB pixels as an RGBA PNG.</summary>
    static class Png
    {
        static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static byte[] Encode(int width, int height, int[] argb)
        {
            using var output = new MemoryStream();
            output.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBe(header, 0, width);
            WriteBe(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(output, "IHDR", header);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                {
                    var row = new byte[1 + width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            var c = argb[y * width + x];
                            row[1 + x * 4] = (byte)(c >> 16);
                            row[2 + x * 4] = (byte)(c >> 8);
                            row[3 + x * 4] = (byte)c;
                            row[4 + x * 4] = (byte)(c >> 24);
                        }
                        z.Write(row);
                    }
                }
                Chunk(output, "IDAT", raw.ToArray());
            }
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            WriteBe(bytes, 0, data.Length);
            for (int i = 0; i < 4; i++)
                bytes[4 + i] = (byte)type[i];
            data.CopyTo(bytes, 8);
            uint crc = 0xffffffff;
            for (int i = 4; i < 8 + data.Length; i++)
                crc = crcTable[(crc ^ bytes[i]) & 0xff] ^ (crc >> 8);
            WriteBe(bytes, 8 + data.Length, (int)~crc);
            output.Write(bytes);
        }

        static void WriteBe(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24);
            b[i + 1] = (byte)(v >> 16);
            b[i + 2] = (byte)(v >> 8);
            b[i + 3] = (byte)v;
        }
    }
}
