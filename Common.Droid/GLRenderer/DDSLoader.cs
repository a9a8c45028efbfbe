/*
 * Reads a DDS file into its size, DXGI format and raw pixel bytes. LoadDDS returns null on any
 * failure and leaves the reason in the static error field. Every call resets that field first, so
 * callers should read it right after a null result.
 */
using System;
using System.IO;

namespace Common.Droid.GLRenderer
{
    // DirectDraw Surface files with a DX10 header (2D or volume textures)
    public static class DDSLoader
    {
        private const int Magic = 0x20534444; // "DDS "
        private const int FourCCDX10 = 0x30315844; // "DX10"

        public enum TextureFormat
        {
            DXGI_FORMAT_UNKNOWN = 0,
            DXGI_FORMAT_R8G8B8A8_UNORM = 28,
            DXGI_FORMAT_R8_UNORM = 61,
        }

        public class DDSInfo
        {
            public int Width;
            public int Height;
            public int Depth;
            public TextureFormat Format;
            public byte[] Data;
        }

        public static string error;

        public static DDSInfo LoadDDS(string filename)
        {
            error = null;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filename)))
                {
                    if (reader.ReadInt32() != Magic)
                    {
                        error = "not a DDS file";
                        return null;
                    }
                    // The 124-byte header follows the 4-byte magic: height is at offset 8, width
                    // at 12, depth at 20 and the pixel format's FourCC at 80. Plain 2D files store
                    // depth 0, which is raised to 1.
                    var header = reader.ReadBytes(124);
                    var info = new DDSInfo
                    {
                        Height = BitConverter.ToInt32(header, 8),
                        Width = BitConverter.ToInt32(header, 12),
                        Depth = Math.Max(1, BitConverter.ToInt32(header, 20)),
                    };
                    if (BitConverter.ToInt32(header, 80) != FourCCDX10)
                    {
                        error = "no DX10 header";
                        return null;
                    }
                    // The DX10 extension header begins with the DXGI format, and the 16 skipped
                    // bytes are its remaining four fields.
                    info.Format = (TextureFormat)reader.ReadInt32();
                    reader.ReadBytes(16);
                    // Everything after the headers becomes Data, including any further mip levels
                    // or slices.
                    info.Data = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
                    return info;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }
    }
}
