/*
 * Builds gzip packets holding two points in a column layout and unpacks them through
 * PointCloudPacketUtilities. The tests check both decoded layouts and the point count bounds. They
 * also check a PointRenderNode that fetches its packet from a file URI, passes the decoded bytes
 * to a callback and writes a cache file. Each instance owns a fresh temp directory, which Dispose
 * removes with its contents.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BimServer.Rendering.PointClouds;
using BimServer.Rendering.PointClouds.Contracts;
using BimServer.Rendering.PointClouds.Loading;
using Xunit;

namespace BimServer.Rendering.Tests
{
    public class PointCloudTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Two points, stored as count, all x, all y, all z (16 bit), then all red, all green, all blue.
        static readonly ushort[] X = { 1, 2 }, Y = { 3, 4 }, Z = { 5, 0xABCD };
        static readonly byte[] R = { 0xFF, 0x10 }, G = { 0x80, 0x20 }, B = { 0x08, 0x30 };

        /// <summary>
        /// The count is written as given, but the data always holds the same two points, so
        /// Packet(-1) and Packet(65537) differ from Packet(2) only in the first int.
        /// </summary>
        static byte[] Packet(int count)
        {
            var raw = new MemoryStream();
            var w = new BinaryWriter(raw);
            w.Write(count);
            foreach (var axis in new[] { X, Y, Z })
                foreach (var v in axis)
                    w.Write(v);
            foreach (var channel in new[] { R, G, B })
                w.Write(channel);
            var packed = new MemoryStream();
            using (var gz = new GZipStream(packed, CompressionMode.Compress))
                gz.Write(raw.ToArray(), 0, (int)raw.Length);
            return packed.ToArray();
        }

        static byte[] Unpacked(byte[] packet)
        {
            // 4 bytes of count plus 2 points of 9 bytes each (three ushort axes and three colour
            // bytes) gives 22. That is more than this 16-byte buffer, so the call is expected to
            // supply a larger one through ref.
            var buffer = new byte[16];
            int length = PointCloudPacketUtilities.DecompressRawByteArray(packet, packet.Length, ref buffer);
            Assert.Equal(4 + 2 * 9, length);
            return buffer;
        }

        static ushort Short(byte[] b, int i)
        {
            return BitConverter.ToUInt16(b, i * 2);
        }

        [Fact]
        public void PacketDecodesToInterleavedPositionsThenColours()
        {
            var output = new byte[4];
            // Each point becomes 6 bytes of x, y, z, and then all colours follow as RGB triples: 2
            // × 6 + 2 × 3 = 18 bytes, with the colours starting at byte 12.
            var result = PointCloudPacketUtilities.DecodePointsByteArrayDeinterleavedColors(Unpacked(Packet(2)), ref output, 3);

            Assert.Equal(2, result.PointCount);
            Assert.Equal(18, result.BufferLength);
            Assert.Equal(new ushort[] { 1, 3, 5, 2, 4, 0xABCD }, Enumerable.Range(0, 6).Select(i => Short(output, i)));
            Assert.Equal(new byte[] { 0xFF, 0x80, 0x08, 0x10, 0x20, 0x30 }, output.Skip(12).Take(6));
        }

        [Fact]
        public void PacketDecodesToRgb565()
        {
            var output = new byte[4];
            int length = PointCloudPacketUtilities.DecodePointsByteArray(Unpacked(Packet(2)), ref output, 3);

            Assert.Equal(16, length);
            // Each point becomes 8 bytes, x, y, z and an RGB565 colour, so 2 × 8 = 16. For the
            // first point, red 0xFF gives 0xF800, green 0x80 gives 0x0400 and blue 0x08 gives
            // 0x0001, making 0xFC01. The second point's colour is ushort 7.
            Assert.Equal(new ushort[] { 1, 3, 5, (0xF8 << 8) | (0x80 << 3) | (0x08 >> 3) }, Enumerable.Range(0, 4).Select(i => Short(output, i)));
            Assert.Equal((ushort)((0x10 << 8) | (0x20 << 3) | (0x30 >> 3)), Short(output, 7));
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(65537)]
        public void PointCountOutOfRangeIsInvalidData(int count)
        {
            var output = new byte[4];
            Assert.Throws<InvalidDataException>(() => PointCloudPacketUtilities.DecodePointsByteArrayDeinterleavedColors(Unpacked(Packet(count)), ref output, 3));
        }

        [Fact]
        public void NodeLoadsItsPacketDecodedAndKeepsItInTheCache()
        {
            var served = Path.Combine(dir, "served");
            Directory.CreateDirectory(Path.Combine(served, "1"));
            File.WriteAllBytes(Path.Combine(served, "1", "2_0_1.gzip"), Packet(2));
            var group = new PointRenderGroup(new PointCloudProcessingData { Step = 8, NumberOfLayers = 2, ColorMode = 3 }, new Uri(served).AbsoluteUri + "/");
            byte[] loaded = null;
            // The callback gets the decoded buffer, the length in use and the point count. Only
            // the first length bytes are kept, since the buffer can be longer.
            var node = new PointRenderNode("2_0_1", 1, group, (bytes, length, count) =>
            {
                loaded = bytes.Take(length).ToArray();
                return new GPUBuffer { PointCount = count };
            });
            Assert.Equal(8, node.PatchOffset.X);
            Assert.Equal(4, node.PatchOffset.Z);

            var cache = Path.Combine(dir, "cache");
            byte[] primary = new byte[8], secondary = new byte[8];
            node.Load(new PointCloudMobileWebService(null), cache, ref primary, ref secondary);

            Assert.Equal(2, node.PointCount);
            // 18 bytes, with the second point's z of 0xABCD at ushort 5, is the deinterleaved
            // layout that colour mode 3 gave above.
            Assert.Equal(18, loaded.Length);
            Assert.Equal(0xABCD, Short(loaded, 5));
            Assert.True(File.Exists(PointCloudPacketUtilities.LocalCacheFilePath(node, cache)));
        }
    }
}
