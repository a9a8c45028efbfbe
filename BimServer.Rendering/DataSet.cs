/*
 * Describes one binary array referenced from a Geometry element and loads it from disk. Get maps
 * the stream index to a file, checks and parses the format, and computes the byte Size. The Read
 * methods then load exactly Size bytes from Offset. They reinterpret those bytes as int, short or
 * ushort according to which method the caller uses, not according to Format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BimServer.Rendering
{
    // A Geometry child element of structure.xml: <Coordinates stream="0" offset="0" count="24" format="4in16"/>
    // format is components, type (i, u, in, un, f) and bits per component; stream is the index of the binary file
    public class DataSet
    {
        public string File;
        public int Offset;
        public int Size;
        public int Count;
        public string Format;

        /// <summary>
        /// Group 1 is the component count and group 3 the bits per component; only 8, 16 and 32
        /// bits are accepted.
        /// </summary>
        private static readonly Regex FormatPattern = new Regex("^([0-9]+)(in|un|i|u|f)(8|16|32)$");

        public static DataSet Get(List<string> files, XElement element, string name, string format)
        {
            var e = element.Element(name);
            if (e == null)
                return null;

            // The element's own format attribute wins, then the caller's expected format, then
            // 1u32; when the caller passes a format, any differing attribute throws below.
            var own = e.Attribute("format")?.Value ?? format ?? "1u32";
            if (format != null && own != format)
                throw new InvalidDataException(name + " has format " + own + ", expected " + format);
            var m = FormatPattern.Match(own);
            if (!m.Success)
                throw new InvalidDataException(name + " has an unknown format " + own);

            // A missing stream attribute selects the first file; the offset and count attributes
            // must be present.
            var set = new DataSet
            {
                File = files[int.Parse(e.Attribute("stream")?.Value ?? "0")],
                Offset = int.Parse(e.Attribute("offset").Value),
                Count = int.Parse(e.Attribute("count").Value),
                Format = own
            };
            // Bytes = count × components × bits / 8, e.g. 24 × 4 × 16 / 8 = 192 for the 4in16
            // sample.
            set.Size = set.Count * int.Parse(m.Groups[1].Value) * int.Parse(m.Groups[3].Value) / 8;
            return set;
        }

        private T[] Read<T>(int elementSize) where T : struct
        {
            var bytes = new byte[Size];
            using (var fs = System.IO.File.OpenRead(File))
            {
                fs.Seek(Offset, SeekOrigin.Begin);
                int read = 0;
                // A stream read may return fewer bytes than asked, so this loops until Size bytes
                // arrive; a zero return before that throws.
                while (read < Size)
                {
                    int l = fs.Read(bytes, read, Size - read);
                    if (l <= 0)
                        throw new EndOfStreamException(File + " ends before " + (Offset + Size));
                    read += l;
                }
            }
            // The element count truncates, e.g. Size 7 with 2-byte elements gives 3 values and the
            // last byte is dropped.
            var result = new T[Size / elementSize];
            Buffer.BlockCopy(bytes, 0, result, 0, result.Length * elementSize);
            return result;
        }

        public int[] ReadIndices()
        {
            return Read<int>(sizeof(int));
        }

        public short[] ReadShortIndices()
        {
            return Read<short>(sizeof(short));
        }

        public ushort[] ReadUShortIndices()
        {
            return Read<ushort>(sizeof(ushort));
        }
    }
}
