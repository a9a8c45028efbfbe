/*
 * Builds a small PNG by hand: each scanline is filtered with the filter named by its row number,
 * and the result is compressed with zlib. The tests check that the SharpPNG reader with
 * GLImageDecoder undoes the filters and returns the original RGBA bytes, and that data without a
 * PNG signature throws FormatException.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using OpenTK.Graphics.ES20;
using SharpPNG;
using Xunit;

namespace CommonDroid.Tests
{
    public class PngTests
    {
        static byte[] Chunk(string type, byte[] data)
        {
            // Writes the length as four big-endian bytes, then the ASCII type, the data and four
            // zero bytes where the chunk's CRC goes.
            var length = new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length };
            return length.Concat(type.Select(c => (byte)c)).Concat(data).Concat(new byte[4]).ToArray();
        }

        /// <summary>A 3x5 RGBA picture whose rows use the filters None, Sub, Up, Average and Paeth in turn.</summary>
        static (byte[] png, byte[] pixels) Picture()
        {
            const int width = 3, height = 5, bpp = 4, stride = width * bpp;
            // Byte values wrap: i = 0 gives 11, i = 1 gives 48, and i = 7 gives 270, which is
            // stored as 14.
            var pixels = Enumerable.Range(0, width * height * bpp).Select(i => (byte)(i * 37 + 11)).ToArray();
            var filtered = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                // The filter type byte is the row number: 0 None, 1 Sub, 2 Up, 3 Average, 4 Paeth.
                filtered.WriteByte((byte)y);
                for (int x = 0; x < stride; x++)
                {
                    int i = y * stride + x;
                    // a is the same channel one pixel to the left, b the byte above, and c the
                    // byte above-left; each is 0 outside the picture.
                    int a = x >= bpp ? pixels[i - bpp] : 0, b = y > 0 ? pixels[i - stride] : 0, c = x >= bpp && y > 0 ? pixels[i - stride - bpp] : 0;
                    int p = a + b - c, pa = System.Math.Abs(p - a), pb = System.Math.Abs(p - b), pc = System.Math.Abs(p - c);
                    // Paeth picks whichever of a, b and c is nearest to a + b - c, preferring a
                    // and then b on ties; Average rounds (a + b) / 2 down.
                    int predictor = y switch { 0 => 0, 1 => a, 2 => b, 3 => (a + b) >> 1, _ => pa <= pb && pa <= pc ? a : pb <= pc ? b : c };
                    // The byte cast keeps the difference modulo 256, as PNG filtering requires.
                    filtered.WriteByte((byte)(pixels[i] - predictor));
                }
            }
            var compressed = new MemoryStream();
            // leaveOpen keeps compressed usable after the zlib stream is disposed; disposing
            // flushes the last block before ToArray reads it.
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                zlib.Write(filtered.ToArray());
            var png = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }
                .Concat(Chunk("IHDR", new byte[] { 0, 0, 0, width, 0, 0, 0, height, 8, 6, 0, 0, 0 }))
                .Concat(Chunk("IDAT", compressed.ToArray()))
                .Concat(Chunk("IEND", new byte[0])).ToArray();
            return (png, pixels);
        }

        [Fact]
        public void ScanlinesAreUnfilteredIntoRgbaPixels()
        {
            var (data, pixels) = Picture();
            var png = new Png();
            var decoder = new GLImageDecoder();
            png.read(new MemoryStream(data), decoder);

            Assert.Equal((3, 5), (png.ihdr.width, png.ihdr.height));
            Assert.Equal(PixelFormat.Rgba, decoder.Format);
            Assert.Equal(pixels, decoder.Buffer);
        }

        [Fact]
        public void DataThatIsNoPngIsRefused()
        {
            // Eight bytes that are not the PNG signature.
            Assert.Throws<System.FormatException>(() => new Png().read(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }), new GLImageDecoder()));
        }
    }
}
