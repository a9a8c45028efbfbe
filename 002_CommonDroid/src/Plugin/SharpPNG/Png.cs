using System;
using System.IO.Compression;
using static System.String;

namespace SharpPNG
{
    public enum ColorType : byte
    {
        GRAY = 0, GRAY_ALPHA = 4, PALETTE = 3, RGB = 2, RGB_ALPHA = 6
    }
}
