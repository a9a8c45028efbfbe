/*
 * Writes small gzip-compressed grid files in two header layouts and reads them back with
 * MeshLookupGrid.ParseFromFile and a render offset. The tests then check the mesh ids that ray
 * traversal and frustum queries return, the model check done by Validate, and the input that
 * parsing rejects. xUnit makes a new instance for each test, so each test has its own temp file,
 * which Dispose deletes afterwards. Write replaces the whole file, so it must run before each
 * ParseFromFile.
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
    public class MeshLookupGridTests : IDisposable
    {
        readonly string file = Path.GetTempFileName();

        // A 4 x 2 x 2 grid of 2 m cells starting at x = 10: mesh 1 in cell (0,0,0), mesh 2 in (2,0,0), mesh 3 in (3,1,1), mesh 4 in (1,1,0).
        static readonly (int X, int Y, int Z, int Mesh)[] Cells = { (0, 0, 0, 1), (2, 0, 0, 2), (3, 1, 1, 3), (1, 1, 0, 4) };

        public void Dispose()
        {
            File.Delete(file);
        }

        void Write(int version, params (int X, int Y, int Z, int Mesh)[] cells)
        {
            Write(version, 4, 2, cells);
        }

        /// <summary>
        /// After the version int, version 2 adds the model cache version, mesh count and triangle
        /// count. Every version then has the origin (10, 0, 0) as three ints, four 16-bit values
        /// for the cell size and dimensions (unsigned in version 2), and per cell three short
        /// indices, one mesh id (ushort in version 2, int otherwise) and a short -1. Any version
        /// other than 2 takes the version 1 layout, which is how the version 3 file is made.
        /// </summary>
        void Write(int version, short sizeX, short sizeY, (int X, int Y, int Z, int Mesh)[] cells)
        {
            using (var gz = new GZipStream(File.Create(file), CompressionLevel.Optimal))
            using (var w = new BinaryWriter(gz))
            {
                w.Write(version);
                if (version == 2)
                {
                    w.Write(9); w.Write(4); w.Write(120);                // model cache version, meshes, triangles
                    w.Write(10); w.Write(0); w.Write(0);                 // offset
                    w.Write((ushort)2); w.Write(sizeX); w.Write(sizeY); w.Write((ushort)2);
                }
                else
                {
                    w.Write(10); w.Write(0); w.Write(0);
                    w.Write((short)2); w.Write(sizeX); w.Write(sizeY); w.Write((short)2);
                }
                foreach (var c in cells)
                {
                    w.Write((short)c.X); w.Write((short)c.Y); w.Write((short)c.Z);
                    if (version == 2)
                        w.Write((ushort)c.Mesh);
                    else
                        w.Write(c.Mesh);
                    w.Write((short)-1);
                }
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void RayCollectsTheMeshesOfTheCellsItCrosses(int version)
        {
            Write(version, Cells);
            // The file puts the grid at x = 10 and the offset is 4, so in render space the grid
            // spans x 6 to 14. A ray along +x at y = z = 0.5 stays in row (y 0, z 0) and crosses
            // cells 0 to 3, where cells 0 and 2 hold meshes 1 and 2.
            var grid = MeshLookupGrid.ParseFromFile(file, new Double3(4, 0, 0));

            // render space is site space less (4, 0, 0)
            Assert.Equal(new[] { 1, 2 }, grid.RayTraverse(new Double3(6.5, 0.5, 0.5), new Double3(1, 0, 0)).OrderBy(x => x));
            Assert.Equal(new[] { 1, 2 }, grid.RayTraverse(new Double3(-20, 0.5, 0.5), new Double3(1, 0, 0)).OrderBy(x => x));
            Assert.Equal(new[] { 1 }, grid.RayTraverse(new Double3(6.5, 0.5, 0.5), new Double3(1, 0, 0), 1));
            // The diagonal ray leaves cell (0,0,0) at x = 8 just as it reaches y = 2. It passes
            // through (1,1,0), which holds mesh 4, and leaves the grid at x = 10, y = 4, so it
            // never meets mesh 2.
            Assert.Equal(new[] { 1, 4 }, grid.RayTraverse(new Double3(6.5, 0.5, 0.5), Double3.Normalize(new Double3(1, 1, 0.01))).OrderBy(x => x));
            Assert.Empty(grid.RayTraverse(new Double3(-20, 10, 0.5), new Double3(1, 0, 0)));
        }

        [Fact]
        public void LargeGridReadsWhole()
        {
            var random = new Random(3);
            var cells = Enumerable.Range(0, 100 * 100).Select(i => (i / 100, i % 100, 0, random.Next(60000))).ToArray();
            Write(2, 100, 100, cells);
            // Offset 10 cancels the file's origin, so the grid starts at render x 0. With 2 m
            // cells, y = 84.5 falls in row 42, which holds every cell with Y == 42. A limit of
            // 1000 goes past the row's end at x = 200.
            var grid = MeshLookupGrid.ParseFromFile(file, new Double3(10, 0, 0));
            var row = cells.Where(c => c.Item2 == 42).Select(c => c.Item4).Distinct().OrderBy(x => x);
            Assert.Equal(row, grid.RayTraverse(new Double3(0.5, 84.5, 0.5), new Double3(1, 0, 0), 1000).OrderBy(x => x));
        }

        [Fact]
        public void ValidateComparesTheModelItWasMadeFor()
        {
            Write(2, Cells);
            var grid = MeshLookupGrid.ParseFromFile(file, Double3.Zero);
            // The file stores 9, 4 meshes and 120 triangles, but Validate takes version,
            // triangles, meshes, as the three calls that each change one argument show.
            Assert.True(grid.Validate(9, 120, 4));
            Assert.False(grid.Validate(8, 120, 4));
            Assert.False(grid.Validate(9, 121, 4));
            Assert.False(grid.Validate(9, 120, 5));
        }

        [Fact]
        public void CellsOutsideTheGridOrUnknownVersionsAreRejected()
        {
            Write(2, (4, 0, 0, 1));
            Assert.Throws<InvalidDataException>(() => MeshLookupGrid.ParseFromFile(file, Double3.Zero));
            Write(3);
            Assert.Throws<NotImplementedException>(() => MeshLookupGrid.ParseFromFile(file, Double3.Zero));
        }

        [Theory]
        [InlineData(10, new[] { 1, 2, 3, 4 })]
        [InlineData(1, new[] { 1, 2 })]
        public void FrustumQueryKeepsCellsInViewAndBelowTheCeiling(float ceiling, int[] expected)
        {
            Write(2, Cells);
            var grid = MeshLookupGrid.ParseFromFile(file, Double3.Zero);
            var frustum = new ViewFrustum();
            frustum.SetFrustum(Viewing.ProjectionFOV(1, 1, 0.5, 100));
            frustum.SetView(Viewing.LookAt(new Double3(14, 2, 30), new Double3(14, 2, 0)));

            // The tests expect this plane to keep what reaches below y = ceiling. With a zero
            // offset, row y 0 spans y 0 to 2 and holds meshes 1 and 2, so a ceiling of 1 drops row
            // 1 with meshes 3 and 4, while a ceiling of 10 keeps all four.
            var ceilingPlane = new List<Float4> { new Float4(0, -1, 0, ceiling) };
            Assert.Equal(expected, grid.GetMeshIDs(frustum, ceilingPlane).OrderBy(x => x));

            frustum.SetView(Viewing.LookAt(new Double3(14, 2, 30), new Double3(14, 2, 60)));
            Assert.Empty(grid.GetMeshIDs(frustum, new List<Float4>()));
        }
    }
}
