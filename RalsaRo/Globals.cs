/*
 * Provides shared helpers: a fixed en-US number format, a pointer-size test for 64-bit mode, and
 * unique temporary file paths.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Globalization;
using RalsaRo.Xml;

namespace RalsaRo
{
    public class Globals
    {
        public static NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;    


        public static bool Is64BitMode()
        {
            return Marshal.SizeOf(typeof(IntPtr)) == 8;
        }

        public static string GetTempFileName(string extension = null)
        {
            extension = extension == null ? "" : "." + extension;

           
            // Removes +, / and = from the base64 GUID so the name holds no path separator or
            // padding; extension "txt" appends ".txt".
            return Path.GetTempPath() + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("+", "").Replace("=", "").Replace("/", "")+extension;
            

        }
    }
}
