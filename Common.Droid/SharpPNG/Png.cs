/*
 * Decodes non-interlaced PNG streams. It checks the signature, then reads chunks until IEND,
 * keeping IHDR, PLTE and tRNS and concatenating all IDAT data. It then inflates that zlib data,
 * reverses each row's filter against the previous row, and passes rows to an IPngImageOutput.
 * Palette and transparency bytes stay raw in plte and trns for the output to read from the Png
 * given to start.
 */
using System;
using System.IO.Compression;
using static System.String;

namespace SharpPNG
{
    public enum ColorType : byte
    {
        /// <summary>
        /// Values are the PNG colour-type byte, so IHDR byte 9 casts directly.
        /// </summary>
        GRAY = 0, GRAY_ALPHA = 4, PALETTE = 3, RGB = 2, RGB_ALPHA = 6
    }
}

namespace SharpPNG
{
    public class IHDR
    {
        public int width;
        public int height;
        public byte bitDepth;
        public ColorType colorType;
        public byte interlace;
    }

    public class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public IHDR ihdr;
        public byte[] plte;
        public byte[] trns;

        /// <summary>
        /// Gray and palette give 1 channel, gray-alpha 2, RGB 3, and RGB_ALPHA or any other value
        /// 4.
        /// </summary>
        public int channels => ihdr.colorType == ColorType.GRAY || ihdr.colorType == ColorType.PALETTE ? 1
            : ihdr.colorType == ColorType.GRAY_ALPHA ? 2 : ihdr.colorType == ColorType.RGB ? 3 : 4;

        /// <summary>
        /// Bits per row rounded up to whole bytes: width 5 at 1 bit gives (5+7)/8 = 1, and width 10
        /// RGB at 8 bits gives 30.
        /// </summary>
        public int bytesPerLine => (ihdr.width * channels * ihdr.bitDepth + 7) / 8;

        public void read(System.IO.Stream stream, IPngImageOutput output)
        {
            var reader = new System.IO.BinaryReader(stream);
            var signature = reader.ReadBytes(8);
            for (int i = 0; i < Signature.Length; i++)
                if (signature.Length != Signature.Length || signature[i] != Signature[i])
                    throw new FormatException("Not a PNG stream");

            var idat = new System.IO.MemoryStream();
            while (true)
            {
                // Each chunk is a big-endian length, a four-character type, the data and a CRC;
                // types not listed below are read and ignored.
                int length = ReadInt(reader);
                string type = new string(reader.ReadChars(4));
                byte[] data = reader.ReadBytes(length);
                reader.ReadBytes(4); // CRC
                if (type == "IHDR")
                {
                    ihdr = new IHDR
                    {
                        width = ReadInt(data, 0),
                        height = ReadInt(data, 4),
                        bitDepth = data[8],
                        colorType = (ColorType)data[9],
                        interlace = data[12],
                    };
                    if (ihdr.interlace != 0)
                        throw new NotSupportedException("Interlaced PNG");
                }
                else if (type == "PLTE")
                    plte = data;
                else if (type == "tRNS")
                    trns = data;
                else if (type == "IDAT")
                    idat.Write(data, 0, data.Length);
                else if (type == "IEND")
                    break;
            }
            if (ihdr == null)
                throw new FormatException(Format("PNG without {0} chunk", "IHDR"));

            output.start(this);
            idat.Position = 0;
            using (var inflater = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int stride = bytesPerLine;
                // Bytes per whole pixel, at least 1: RGBA at 8 bits gives 4, RGB at 16 bits gives
                // 6, and 1-bit gray gives 1.
                int bpp = Math.Max(1, channels * ihdr.bitDepth / 8);
                // The all-zero previous row serves the first row; line keeps the filter type byte
                // at index 0.
                var previous = new byte[stride];
                var line = new byte[stride + 1];
                for (int y = 0; y < ihdr.height; y++)
                {
                    inflater.ReadExactly(line, 0, line.Length);
                    Unfilter(line[0], line, previous, bpp);
                    // The same line array is reused for the next row, so the output must copy
                    // whatever it keeps.
                    output.writeLine(line, 1);
                    Buffer.BlockCopy(line, 1, previous, 0, stride);
                }
            }
            output.finish();
        }

        /// <summary>
        /// Reverses one row's filter in place, with indexes shifted by the filter byte. a is the
        /// byte one pixel left, b the byte above and c the byte above-left; filter 0 or an unknown
        /// filter leaves the row unchanged.
        /// </summary>
        private static void Unfilter(byte filter, byte[] line, byte[] previous, int bpp)
        {
            for (int i = 1; i < line.Length; i++)
            {
                int a = i > bpp ? line[i - bpp] : 0;
                int b = previous[i - 1];
                int c = i > bpp ? previous[i - 1 - bpp] : 0;
                switch (filter)
                {
                    case 1:
                        line[i] = (byte)(line[i] + a);
                        break;
                    case 2:
                        line[i] = (byte)(line[i] + b);
                        break;
                    case 3:
                        line[i] = (byte)(line[i] + ((a + b) >> 1));
                        break;
                    case 4:
                        // Paeth: a = 10, b = 20, c = 15 give p = 15 and distances 5, 5, 0, so c is
                        // chosen.
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        line[i] = (byte)(line[i] + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c));
                        break;
                }
            }
        }

        private static int ReadInt(System.IO.BinaryReader reader) => ReadInt(reader.ReadBytes(4), 0);

        /// <summary>
        /// Big-endian 32-bit read: bytes 00 00 01 00 give 256.
        /// </summary>
        private static int ReadInt(byte[] data, int offset) => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
    }
}
