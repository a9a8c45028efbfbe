/*
 * Round-trips a small packed model through SlimNode: the test writes a zip holding a structure XML
 * and three delta-coded binary streams, has SlimNode.Unpack turn it into files beside a base name,
 * then loads them with SlimNode.Load. The loaded nodes are checked for their buffers, material,
 * world bounds, binary validation and clip-plane culling. Each test instance owns a fresh
 * temporary directory, which Dispose removes, so the zip, the base name and the unpacked files
 * never meet those of another test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RalsaRo.Geometry3D;
using Xunit;

namespace BimServer.Rendering.Tests
{
    public class SlimNodeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own temporary
        /// directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Four vertices of x, y, z and w; the extremes 32767 and -32768 force the delta coding to
        /// wrap around the short range.
        /// </summary>
        static readonly short[] Coordinates = { 100, -200, 300, 0, 32767, 5, -32768, 0, 7, 8, 9, 0, -1, -2, -3, 0 };
        static readonly ushort[] Indices = { 0, 1, 2, 2, 3, 0 };
        static readonly int[] Ids = { 10, 11, 12, 13, 5, 7 }; // four vertex ids, then two contained ids

        /// <summary>
        /// Each Stream names a zip entry, and the streams are counted 0, 1 and 2 in order.
        /// ContainedIds starts at byte 16 of stream 2, just past the four 4-byte vertex ids. The
        /// child shape reads the same streams but takes only three indices.
        /// </summary>
        const string Structure = @"<Scene compact=""true"">
  <Stream file=""data.b00"" delta16=""1"" interleave16x4=""1"" />
  <Stream file=""data.b01"" delta16=""1"" />
  <Stream file=""data.b02"" delta32=""1"" />
  <Shape>
    <Transformation translation=""10 0 0"" scale=""2 2 2"" />
    <Material><MaterialParams diffuse=""255,0,51"" is_transparent=""true"" transparency=""0.25"" /></Material>
    <Geometry boundingcenter=""0 0 0"" boundingradius=""1.73"" bbmin=""-1 -1 -1"" bbmax=""1 1 1"" trianglearea=""2"">
      <Coordinates stream=""0"" offset=""0"" count=""4"" format=""4in16"" />
      <TriangleIndices stream=""1"" offset=""0"" count=""6"" />
      <VertexIds stream=""2"" offset=""0"" count=""4"" />
      <ContainedIds stream=""2"" offset=""16"" count=""2"" />
      <SubMesh idxlow=""0"" idxhigh=""3"" bbmin=""-1 -1 -1"" bbmax=""0 0 0"" />
    </Geometry>
    <Children>
      <Shape>
        <Transformation translation=""0 5 0"" rotation=""0 1 0 1.5707963"" />
        <Geometry boundingcenter=""1 0 0"" boundingradius=""0.5"">
          <Coordinates stream=""0"" offset=""0"" count=""4"" />
          <TriangleIndices stream=""1"" offset=""0"" count=""3"" />
          <VertexIds stream=""2"" offset=""0"" count=""4"" />
        </Geometry>
      </Shape>
    </Children>
  </Shape>
</Scene>";

        public void Dispose()
        {
            // Recursive, because the directory holds the zip and every file Unpack writes.
            Directory.Delete(dir, true);
        }

        // The packed model: coordinates stored plane by plane (all x, all y, all z, all w) and delta coded,
        // indices and ids delta coded.
        string WriteDc3()
        {
            return WriteDc3(Structure, Coordinates, Indices, Ids);
        }

        string WriteDc3(string structure, short[] coordinates, ushort[] indices, int[] ids)
        {
            int vertices = coordinates.Length / 4;
            // Turns vertex-major data into plane-major data: the x plane is 100, 32767, 7, -1,
            // followed by the y, z and w planes.
            var planar = Enumerable.Range(0, 4).SelectMany(c => Enumerable.Range(0, vertices).Select(v => coordinates[v * 4 + c])).ToArray();
            // One running delta across all four planes, starting from 0: the x plane gives 100,
            // 32667, -32760, -8, and the y plane begins with -200 - (-1) = -199. The short cast
            // wraps overflow, so in the z plane -32768 - 300 = -33068 is stored as 32468.
            var deltaShorts = planar.Select((x, i) => (short)(x - (i == 0 ? 0 : planar[i - 1]))).ToArray();
            // Indices 0, 1, 2, 2, 3, 0 become 0, 1, 1, 0, 1, -3, stored as shorts.
            var deltaIndices = indices.Select((x, i) => (short)(x - (i == 0 ? 0 : indices[i - 1]))).ToArray();
            // The delta runs straight on from the vertex ids into the contained ids: 10, 1, 1, 1,
            // -8, 2.
            var deltaIds = ids.Select((x, i) => x - (i == 0 ? 0 : ids[i - 1])).ToArray();

            var path = Path.Combine(dir, "model.dc3");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, byte[] bytes)
                {
                    using (var s = zip.CreateEntry(name).Open())
                        s.Write(bytes, 0, bytes.Length);
                }
                // Entry names must match the file attributes of the Stream elements.
                Add("structure.xml", System.Text.Encoding.UTF8.GetBytes(structure));
                Add("data.b00", Bytes(deltaShorts));
                Add("data.b01", Bytes(deltaIndices));
                Add("data.b02", Bytes(deltaIds));
            }
            return path;
        }

        /// <summary>
        /// Copies the raw bytes of a primitive array in the machine's byte order; a 16-element
        /// short array gives 32 bytes.
        /// </summary>
        static byte[] Bytes(Array values)
        {
            var bytes = new byte[Buffer.ByteLength(values)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Unpacks to files named after "model" in the test directory, checks that all of them
        /// exist, and loads them. ToList runs the whole load inside the calling test.
        /// </summary>
        List<SlimNode> UnpackAndLoad(Double3 offset, string dc3 = null)
        {
            var basefile = Path.Combine(dir, "model");
            SlimNode.Unpack(dc3 ?? WriteDc3(), basefile);
            Assert.True(SlimNode.HasAllFiles(basefile));
            return SlimNode.Load(basefile + ".xml", basefile + ".bin", offset).ToList();
        }

        [Fact]
        public void UnpackedModelLoadsWithItsBuffersTransformsAndMaterial()
        {
            var nodes = UnpackAndLoad(new Double3(0, 0, 100));
            Assert.Equal(2, nodes.Count);
            var node = nodes[0];

            Assert.Equal(Coordinates, node.VertexBuffer.ReadShortIndices());
            Assert.Equal(Indices, node.IndexBuffer.ReadUShortIndices());
            Assert.Equal(Ids.Take(4), node.VertexIDBuffer.ReadIndices());
            Assert.Equal(new[] { 5, 7 }, node.ContainedIDs);
            Assert.Equal(6, node.IndexBuffer.Count);
            // Vertex buffer 4 x 4 shorts = 32 bytes, index buffer 6 ushorts = 12 bytes, vertex ids
            // 4 ints = 16 bytes.
            Assert.Equal(32 + 12 + 16, node.GPUBufferSize());

            // Diffuse 255,0,51 divided by 255 gives 1, 0, 0.2, and alpha is 1 minus the
            // transparency of 0.25.
            Assert.Equal(new Float3(1, 0, 0.2f), node.Color);
            Assert.True(node.IsTransparent);
            Assert.Equal(0.75f, node.Alpha);
            Assert.Equal(2, node.Area);

            // The center 0,0,0 is scaled by 2, moved 10 in x and then moved by the load offset of
            // 100 in z. The same steps take the box -1..1 to x 8..12, y -2..2, z 98..102, and the
            // submesh's max corner 0,0,0 to 10,0,100.
            AssertNear(new Float3(10, 0, 100), node.WorldBoundingSphere.Center);
            Assert.Equal(2 * Math.Sqrt(3), node.WorldBoundingSphere.Radius, 3);
            AssertNear(new Float3(8, -2, 98), node.WorldBoundingBox.Min);
            AssertNear(new Float3(12, 2, 102), node.WorldBoundingBox.Max);
            AssertNear(new Float3(10, 0, 100), node.SubMeshes.Single().WorldBoundingBox.Max);

            // The child is scaled and moved by its parent after its own quarter turn about y (x to -z).
            AssertNear(new Float3(10, 10, 98), nodes[1].WorldBoundingSphere.Center);
            // The child's center 1,0,0 turns to 0,0,-1, moves to 0,5,-1, is doubled to 0,10,-2,
            // and reaches 10,10,98 after the parent's move and the offset. The child lists no
            // bbmin, bbmax or ContainedIds, so both of these stay null.
            Assert.Null(nodes[1].WorldBoundingBox);
            Assert.Null(nodes[1].ContainedIDs);

            // Must not throw on the freshly unpacked files; the truncation test below is the
            // failing counterpart.
            SlimNode.ValidateBinaries(nodes);
        }

        [Fact]
        public void LargeStreamsUnpackWhole()
        {
            // A fixed seed gives the same large data on every run.
            var random = new Random(5);
            var coordinates = Enumerable.Range(0, 4 * 30000).Select(i => (short)random.Next(short.MinValue, short.MaxValue)).ToArray();
            var indices = Enumerable.Range(0, 30001).Select(i => (ushort)random.Next(30000)).ToArray();
            var ids = Enumerable.Range(0, 30000).Select(i => random.Next()).ToArray();
            // Every count of 4 becomes 30000, which covers both shapes' coordinates and the vertex
            // ids, and the six indices become 30001; the contained ids keep their count of 2. The
            // streams then hold 240000 coordinate bytes, 60002 index bytes and 120000 id bytes.
            var structure = Structure.Replace("count=\"4\"", "count=\"30000\"").Replace("count=\"6\"", "count=\"30001\"");

            var node = UnpackAndLoad(Double3.Zero, WriteDc3(structure, coordinates, indices, ids))[0];
            Assert.Equal(coordinates, node.VertexBuffer.ReadShortIndices());
            Assert.Equal(indices, node.IndexBuffer.ReadUShortIndices());
            Assert.Equal(ids, node.VertexIDBuffer.ReadIndices());
        }

        static void AssertNear(Float3 expected, Float3 actual)
        {
            // Passes within a distance of 0.001 and reports both points when it fails.
            Assert.True(expected.Dist(actual) < 1e-3, expected + " != " + actual);
        }

        [Fact]
        public void TruncatedBinaryFailsValidation()
        {
            var nodes = UnpackAndLoad(Double3.Zero);
            // Unpacked streams take the base name plus the stream's extension. Cutting model.b01
            // to 8 bytes leaves fewer than the 12 bytes the six indices need.
            using (var f = File.OpenWrite(Path.Combine(dir, "model.b01")))
                f.SetLength(8);
            var e = Assert.Throws<Exception>(() => SlimNode.ValidateBinaries(nodes));
            Assert.Contains("Too small binary file", e.Message);
        }

        [Fact]
        public void OnlyTheCompactFormatLoads()
        {
            var xml = Path.Combine(dir, "old.xml");
            // A scene without compact="true" must be refused.
            File.WriteAllText(xml, "<Scene />");
            File.WriteAllBytes(Path.Combine(dir, "old.bin"), new byte[4]);
            // ToList makes any deferred enumeration run inside the lambda, so the exception
            // reaches Assert.Throws.
            var e = Assert.Throws<Exception>(() => SlimNode.Load(xml, Path.Combine(dir, "old.bin"), Double3.Zero).ToList());
            Assert.Equal("Not compact format", e.Message);
        }

        [Theory]
        [InlineData(1, 0, 0, -20, true)]    // keeps x >= 20: the node (x 8..12) is wholly outside
        [InlineData(-1, 0, 0, 11, false)]   // keeps x <= 11: cuts through the node
        [InlineData(0, 1, 0, -2.5, true)]   // keeps y >= 2.5: the sphere reaches over it, the box does not
        [InlineData(0, 1, 0, 1, false)]     // keeps y >= -1
        public void ClipPlanesCullByBoundingSphereThenBox(float x, float y, float z, float w, bool culled)
        {
            // With no offset, the sphere is centered at 10,0,0 with a radius of about 3.46, and
            // the box spans x 8..12 and y -2..2. In the third case the sphere reaches y 3.46, past
            // the plane at 2.5, but the box stops at y 2, so the box check culls the node.
            var node = UnpackAndLoad(Double3.Zero)[0];
            Assert.Equal(culled, node.Cull(new List<Float4> { new Float4(x, y, z, w) }));
        }
    }
}
