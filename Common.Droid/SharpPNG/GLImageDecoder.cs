/*
 * Receives decoded PNG rows and packs them into one byte array ready for a GL texture upload, with
 * Format naming the matching GL pixel format. start must run first to size Buffer. After that,
 * writeLine must be called once per row from top to bottom, because each call advances the row
 * counter.
 */
using System;
using OpenTK.Graphics.ES20;

namespace SharpPNG
{
    // Palette images become RGBA; 16-bit samples keep their high byte
    public class GLImageDecoder : IPngImageOutput
    {
        private Png png;
        private int row;
        private int components;

        public PixelFormat Format { get; private set; }

        public byte[] Buffer { get; private set; }

        public void start(Png png)
        {
            this.png = png;
            row = 0;
            // Grey, grey-alpha and RGB keep their channel count; everything else, including
            // palette images, gets four channels.
            switch (png.ihdr.colorType)
            {
                case ColorType.GRAY:
                    Format = PixelFormat.Luminance;
                    components = 1;
                    break;
                case ColorType.GRAY_ALPHA:
                    Format = PixelFormat.LuminanceAlpha;
                    components = 2;
                    break;
                case ColorType.RGB:
                    Format = PixelFormat.Rgb;
                    components = 3;
                    break;
                default:
                    Format = PixelFormat.Rgba;
                    components = 4;
                    break;
            }
            // One byte per channel, whatever the bit depth.
            Buffer = new byte[png.ihdr.width * png.ihdr.height * components];
        }

        public void writeLine(byte[] data, int offset)
        {
            int width = png.ihdr.width;
            int bitDepth = png.ihdr.bitDepth;
            int target = row * width * components;
            if (png.ihdr.colorType == ColorType.PALETTE)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = Sample(data, offset, x, bitDepth);
                    // The palette stores RGB triples, so an entry starts at index * 3, and entries
                    // without a transparency value are opaque.
                    Buffer[target++] = png.plte[index * 3];
                    Buffer[target++] = png.plte[index * 3 + 1];
                    Buffer[target++] = png.plte[index * 3 + 2];
                    Buffer[target++] = png.trns != null && index < png.trns.Length ? png.trns[index] : (byte)255;
                }
            }
            else
            {
                for (int i = 0; i < width * components; i++)
                {
                    int sample = Sample(data, offset, i, bitDepth);
                    // Samples under 8 bits are stretched to 0..255; for example, a 2-bit sample of
                    // 2 gives 2 * 255 / 3 = 170.
                    Buffer[target++] = (byte)(bitDepth < 8 ? sample * 255 / ((1 << bitDepth) - 1) : sample);
                }
            }
            row++;
        }

        public void finish()
        {
        }

        private static int Sample(byte[] data, int offset, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 16:
                    // PNG stores samples big-endian, so the first of the two bytes is the one
                    // read.
                    return data[offset + index * 2];
                case 8:
                    return data[offset + index];
                default:
                    // Sub-byte samples are packed from the most significant bit; at 4-bit depth,
                    // index 3 is bit 12, which is the low nibble of the second byte.
                    int bit = index * bitDepth;
                    return (data[offset + bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1);
            }
        }
    }
}
