/*
 * Loads a gzip-compressed spatial index that maps fixed-size cubic cells to the mesh IDs inside
 * them, and answers two queries over it: which meshes a ray may pass, and which meshes lie in a
 * view frustum between floor and ceiling planes. ParseFromFile reads a version number and hands
 * the rest of the stream to a version-specific parser. It then shifts every cell center from site
 * space into render space. Coordinates move through three spaces: render space plus RenderOffset
 * gives site space, and site space minus the integer grid offset gives grid space, whose origin is
 * the grid's minimum corner. Validate lets a caller check the index against the model it should
 * describe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalsaRo.Geometry3D;
using System.IO.Compression;
using System.Diagnostics;
using System.Linq;

namespace BimServer.Rendering
{
    /// <summary>
    /// Dit er en opslagstabel der i fast opløsning fortæller om hvilke objekter der er indenfor i den 3D væksel der peges på,
    /// denne tabel indlæses fra en komprimeret fil.
    /// </summary>
    public class MeshLookupGrid
    {
        /// <summary>
        /// Indexed [x, y, z] by cell index; a null entry means the cell holds no meshes, so every
        /// reader checks for null.
        /// </summary>
        private Cell[,,] Grid;
        /// <summary>
        /// Grid origin in site space, in whole units; cell (i, j, k) starts at this offset plus i,
        /// j and k times CellSize.
        /// </summary>
        private int OffsetX;
        private int OffsetY;
        private int OffsetZ;
        private UInt16 CellSize;
        /// <summary>
        /// Half the diagonal of one cell, so a sphere of this radius around a cell center encloses
        /// the whole cube.
        /// </summary>
        private double CellBoundingRadius;

        private UInt16 SizeX;
        private UInt16 SizeY;
        private UInt16 SizeZ;

        /// <summary>
        /// Added to render-space points to get site space; it has also been subtracted from every
        /// cell center at load.
        /// </summary>
        private Double3 RenderOffset;
        /// <summary>
        /// Format version from the file header; Validate uses it to decide which stored counts can
        /// be compared.
        /// </summary>
        private int IndexVersion;

        private int NumMeshes;
        private int ModelCacheVersion;
        private int NumTriangles;

        /// <summary>
        /// MeshIDs is not deduplicated; repeated IDs collapse only when queries union them into a
        /// HashSet.
        /// </summary>
        private class Cell
        {
            public Double3 Center;
            public List<int> MeshIDs = new List<int>();

            public void Add(int id)
            {
                MeshIDs.Add(id);
            }
        }


        /// <summary>
        /// Parses a MeshLookupGrid from a file. This is stored a compressed file, which is why GZip is used.
        /// </summary>
        /// <param name="filename">The name of the file</param>
        /// <param name="renderOffset">The current site offset of the render space</param>
        /// <returns></returns>
        public static MeshLookupGrid ParseFromFile(string filename, Double3 renderOffset)
        {
            Stopwatch.StartNew();

            using (FileStream input = new FileInfo(filename).OpenRead())
            {
                using (GZipStream defstream = new GZipStream(input, CompressionMode.Decompress))
                {
                    MeshLookupGrid grid;

                    // The first four bytes of the decompressed stream are the format version; any
                    // value other than 1 or 2 throws.
                    var vb = new byte[4];
                    defstream.ReadExactly(vb,0,4);
                    var version = BitConverter.ToInt32(vb, 0);
                    switch (version)
                    {
                        case 1:
                            grid = ParseVersion1(defstream);
                            break;
                        case 2:
                            grid = ParseVersion2(defstream);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    // Set here because the version parsers build the grid without knowing the
                    // version or the render offset.
                    grid.IndexVersion = version;
                    grid.RenderOffset = renderOffset;

                    var grids = grid.Grid;
                    int x1 = grids.GetUpperBound(0);
                    int y1 = grids.GetUpperBound(1);
                    int z1 = grids.GetUpperBound(2);
                    for (int x = grids.GetLowerBound(0); x <= x1; x++)
                    {
                        for (int y = grids.GetLowerBound(1); y <= y1; y++)
                        {
                            for (int z = grids.GetLowerBound(2); z <= z1; z++)
                            {
                                var cell = grids[x, y, z];
                                if (cell != null)
                                {
                                    // Example: a center parsed at site x 110 with renderOffset.X
                                    // 10 becomes 100, matching the render-space points that
                                    // GetMeshIDs tests against the frustum.
                                    cell.Center = cell.Center - renderOffset;
                                }
                            }
                        }
                    }

                    return grid;
                }
            }
        }

        /// <summary>
        /// Version 2 layout: a 32-byte header (model cache version, mesh count and triangle count,
        /// three Int32 offsets, a UInt16 cell size and three UInt16 dimensions), then cell records
        /// until the stream ends. Each record is three UInt16 cell indices followed by UInt16 mesh
        /// IDs closed by 0xFFFF, all in the byte order BitConverter uses on the machine.
        /// </summary>
        private static MeshLookupGrid ParseVersion2(Stream stream)
        {
            var grid = new MeshLookupGrid();

            int len = 32;
            var vb = new byte[len];
            stream.ReadExactly(vb, 0, len);

            grid.ModelCacheVersion = BitConverter.ToInt32(vb, 0);
            grid.NumMeshes = BitConverter.ToInt32(vb, 4);
            grid.NumTriangles = BitConverter.ToInt32(vb, 8);

            var offsetX = BitConverter.ToInt32(vb, 12);
            var offsetY = BitConverter.ToInt32(vb, 16);
            var offsetZ = BitConverter.ToInt32(vb, 20);
            var cellSize = BitConverter.ToUInt16(vb, 24);
            grid.CellSize = cellSize;
            grid.SizeX = BitConverter.ToUInt16(vb, 26);
            grid.SizeY = BitConverter.ToUInt16(vb, 28);
            grid.SizeZ = BitConverter.ToUInt16(vb, 30);

            grid.OffsetX = offsetX;
            grid.OffsetY = offsetY;
            grid.OffsetZ = offsetZ;

            Cell[,,] cells = new Cell[grid.SizeX, grid.SizeY, grid.SizeZ];



            // With throwOnEndOfStream false, ReadAtLeast returns 0 at the end of the stream, which
            // ends the record loop; the ReadExactly calls throw EndOfStreamException if a record
            // is cut short.
            while (stream.ReadAtLeast(vb.AsSpan(0, 6), 6, false) > 0)
            {
                var X = BitConverter.ToUInt16(vb, 0);
                var Y = BitConverter.ToUInt16(vb, 2);
                var Z = BitConverter.ToUInt16(vb, 4);
                stream.ReadExactly(vb, 0, 2);

                var n = BitConverter.ToUInt16(vb, 0);

                // 0xFFFF ends the current cell's list, so mesh ID 65535 cannot be stored in this
                // format.
                while (n != UInt16.MaxValue)
                {
                    // Checked inside the ID loop, so a record with an empty ID list is never
                    // bounds-checked and creates no cell.
                    if (!grid.IsWithinGrid(X, Y, Z))
                        throw new InvalidDataException("Cell coordinates lie outside the grid dimensions.");

                    if (cells[X, Y, Z] == null)
                    {

                        // Site-space center is the cell index plus one half, times the cell size,
                        // plus the grid offset; X 2, cell size 4 and offset 100 give 110.
                        cells[X, Y, Z] = new Cell
                        { 
                            Center = ( new Double3(X + (float)0.5, 
                                       Y + (float)0.5, Z + (float)0.5) 
                                       * cellSize)
                                       + new Double3(offsetX, offsetY, offsetZ)
                        };

                    }
                    cells[X, Y, Z].Add(n);

                    stream.ReadExactly(vb, 0, 2);

                    n = BitConverter.ToUInt16(vb, 0);
                }
            }

            // sqrt(3) * size / 2; a cell size of 4 gives about 3.46.
            grid.CellBoundingRadius = Math.Sqrt((cellSize * 0.5) * (cellSize * 0.5) * 3);

            grid.Grid = cells;
            return grid;
        }

        /// <summary>
        /// Returns false when the index does not match the given model. Version 1 files carry no
        /// cache version or triangle count, so for them only the mesh count, derived at parse time,
        /// is compared.
        /// </summary>
        public bool Validate(int buildingModelCacheVersion, int triangleCount, int meshCount)
        {
            if (IndexVersion >= 2)
            {
                if (buildingModelCacheVersion != ModelCacheVersion)
                    return false;
                if (NumTriangles != triangleCount)
                    return false;
            }
            if (meshCount != NumMeshes)
                return false;
            return true;
        }

        /// <summary>
        /// Version 1 layout: a 20-byte header of three Int32 offsets and four Int16 values (cell
        /// size, then the three dimensions), then records of three Int16 cell indices and four-byte
        /// mesh IDs. The header has no mesh count, so it is taken as the largest ID seen plus one.
        /// </summary>
        private static MeshLookupGrid ParseVersion1(Stream stream)
        {
            var grid = new MeshLookupGrid();

            int len = 20;
            var vb = new byte[len];
            stream.ReadExactly(vb, 0, len);

            var offsetX = BitConverter.ToInt32(vb, 0);
            var offsetY = BitConverter.ToInt32(vb, 4);
            var offsetZ = BitConverter.ToInt32(vb, 8);

            Int16 cellsize = BitConverter.ToInt16(vb, 12);
            grid.CellSize = (UInt16)cellsize;
            grid.SizeX = (UInt16)BitConverter.ToInt16(vb, 14);
            grid.SizeY = (UInt16)BitConverter.ToInt16(vb, 16);
            grid.SizeZ = (UInt16)BitConverter.ToInt16(vb, 18);

            grid.OffsetX = offsetX;
            grid.OffsetY = offsetY;
            grid.OffsetZ = offsetZ;

            var maxMeshID = -1;
            Cell[,,] cells = new Cell[grid.SizeX, grid.SizeY, grid.SizeZ];

            while (stream.ReadAtLeast(vb.AsSpan(0, 6), 6, false) > 0)
            {
                var X = BitConverter.ToInt16(vb, 0);
                var Y = BitConverter.ToInt16(vb, 2);
                var Z = BitConverter.ToInt16(vb, 4);

                stream.ReadExactly(vb, 0, 2);
                var n = BitConverter.ToInt16(vb, 0);

                while (n != -1)
                {

                    // The mesh ID is four bytes whose first two were already read as n; reading
                    // the other two into bytes 2 and 3 lets ToInt32 rebuild the full ID, and an ID
                    // whose first two bytes read as -1 is taken as the end of the list.
                    stream.ReadExactly(vb, 2, 2);

                    var meshID = BitConverter.ToInt32(vb, 0);
                    maxMeshID = Math.Max(maxMeshID, meshID);

                    if (!grid.IsWithinGrid(X, Y, Z))
                        throw new InvalidDataException("Cell coordinates lie outside the grid dimensions.");


                    if (cells[X, Y, Z] == null)
                    {

                        cells[X, Y, Z] = new Cell
                        {
                            Center = (new Double3(X + (float)0.5, Y + (float)0.5, Z + (float)0.5) * cellsize)
                            + new Double3(offsetX, offsetY, offsetZ)
                        };
                    }
                    cells[X, Y, Z].Add(meshID);
                    stream.ReadExactly(vb, 0, 2);

                    n = BitConverter.ToInt16(vb, 0);
                }
            }
            // With no IDs at all maxMeshID stays -1, giving 0 meshes.
            grid.NumMeshes = maxMeshID + 1;

            grid.CellBoundingRadius = Math.Sqrt((cellsize * 0.5) * (cellsize * 0.5) * 3);

            grid.Grid = cells;
            return grid;
        }

        /// <summary>
        /// Slab test: for each axis the ray parameters at the two bounding planes are computed. The
        /// entry parameter is the largest near value and the exit parameter the smallest far value.
        /// The ray hits when exit is not before entry and exit is not behind the origin. The
        /// returned point is at the entry parameter.
        /// </summary>
        private Double3? IntersectBox(Double3 orig, Double3 dir, Double3 box_max, Double3 box_min)
        {
            Double3 invdir = new Double3(1 / dir.X, 1 / dir.Y, 1 / dir.Z);

            Double3 tmin = Mul(box_min - orig, invdir);
            Double3 tmax = Mul(box_max - orig, invdir);

            Double3 realmin = Double3.Min(tmin, tmax);
            Double3 realmax = Double3.Max(tmin, tmax);

            double mintest = Math.Min(Math.Min(realmax.X, realmax.Y), realmax.Z);
            double maxtest = Math.Max(Math.Max(realmin.X, realmin.Y), realmin.Z);

            return mintest >= maxtest && mintest >= 0 ? (maxtest * dir + orig) : (Double3?)null;
        }

        /// <summary>
        /// Component-wise product, used to multiply by the inverse direction.
        /// </summary>
        private Double3 Mul(Double3 a, Double3 b)
        {
            return new Double3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }

        /// <summary>
        /// Result is still in world units, not cell indices; dividing by CellSize gives cell
        /// coordinates.
        /// </summary>
        private Double3 RenderSpaceToGridSpace(Double3 v)
        {
            var spaceSiteSpace = RenderSpaceToSiteSpace(v);
            return SiteSpaceToGridSpace(spaceSiteSpace);
        }

        private Double3 SiteSpaceToGridSpace(Double3 vSiteSpace)
        {
            var off = new Double3(OffsetX, OffsetY, OffsetZ);
            return vSiteSpace - off;
        }

        private Double3 RenderSpaceToSiteSpace(Double3 v)
        {
            return v + RenderOffset;
        }

        /// <summary>
        /// Valid indices run from 0 to Size - 1 on each axis.
        /// </summary>
        private bool IsWithinGrid(int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x < SizeX && y < SizeY && z < SizeZ;
        }
        
        /// <summary>
        /// Gennemløber gitteret langs strålen fra renderOrigin i retningen renderDir
        /// og samler ID'erne på de meshes der ligger i de celler strålen rammer
        /// </summary>
        /// <param name="renderOrigin">Rendering space</param>
        /// <param name="renderDir">Rendring space</param>
        /// <param name="tMax">Hvor langt der skal kastes</param>
        /// <returns></returns>
        public ISet<int> RayTraverse(Double3 renderOrigin, Double3 renderDir, float tMax = 1000)
        {
            //Kraftigt inspireret af http://www.cse.chalmers.se/edu/year/2010/course/TDA361/grid.pdf

            double CalcTMax(int step, double dir, double orig, double initCellCenter)
            {
                // Parameter distance from the origin to the first cell boundary in the step
                // direction, where that boundary is the first cell's center plus half a cell
                // toward the step. Cell size 4, center 10, step +1, origin 11 and direction 0.5
                // give (12 - 11) / 0.5 = 2. A zero step returns double.MaxValue so that axis is
                // never chosen.
                return step == 0 ? double.MaxValue : (Math.Abs(((initCellCenter + (step * CellSize / 2)) - orig) / dir));
            }

            HashSet<int> intersections = new HashSet<int>();


            // Only the origin is translated; the direction is the same in both spaces because they
            // differ only by a translation.
            Double3 gridOrigin = RenderSpaceToGridSpace(renderOrigin);

            // Cell index of the origin, from truncating its grid-space coordinates and dividing by
            // the cell size.
            int x = ((int)gridOrigin.X) / CellSize;
            int y = ((int)gridOrigin.Y) / CellSize;
            int z = ((int)gridOrigin.Z) / CellSize;

            if (!IsWithinGrid(x, y, z))
            {
                //hvis origo ligger uden for gitteret, skæres strålen med gitterets AABB

                var inter = IntersectBox(gridOrigin, renderDir, new Double3(SizeX * CellSize, SizeY * CellSize, SizeZ * CellSize), new Double3(0, 0, 0));
                // A ray that misses the grid's bounding box finds nothing and gets an empty set.
                if (inter == null)
                    return intersections;
                gridOrigin = (Double3)inter;

                // The entry point lies on the box surface, where division can land exactly on
                // Size, so the indices are clamped into range. From here on all t values are
                // measured from this entry point, so tMax counts from where the ray enters the
                // grid.
                x = Math.Max(0, Math.Min(SizeX - 1, (int)(gridOrigin.X / CellSize)));
                y = Math.Max(0, Math.Min(SizeY - 1, (int)(gridOrigin.Y / CellSize)));
                z = Math.Max(0, Math.Min(SizeZ - 1, (int)(gridOrigin.Z / CellSize)));
            }

            // The starting cell is collected before stepping because the loop only collects cells
            // after a step.
            var firstCell = Grid[x, y, z];
            var firstCellCenter = new Double3((x + 0.5) * CellSize, (y + 0.5) * CellSize, (z + 0.5) * CellSize);

            if (firstCell != null)
            {
                intersections.UnionWith(firstCell.MeshIDs);
            }

            // Each axis moves -1, 0 or +1 cells per step.
            int stepX = Math.Sign(renderDir.X);
            int stepY = Math.Sign(renderDir.Y);
            int stepZ = Math.Sign(renderDir.Z);

            double tMaxX = CalcTMax(stepX, renderDir.X, gridOrigin.X, firstCellCenter.X);
            double tMaxY = CalcTMax(stepY, renderDir.Y, gridOrigin.Y, firstCellCenter.Y);
            double tMaxZ = CalcTMax(stepZ, renderDir.Z, gridOrigin.Z, firstCellCenter.Z);

            // Parameter length of one whole cell along each axis, CellSize / |dir|; cell size 4
            // and dir.X 0.5 give 8.
            double tDeltaX = (CellSize / renderDir.X) * stepX;
            double tDeltaY = (CellSize / renderDir.Y) * stepY;
            double tDeltaZ = (CellSize / renderDir.Z) * stepZ;

            // Index one past the grid edge in the step direction; reaching it means the ray has
            // left the grid.
            int stopX = (stepX > 0) ? SizeX : -1;
            int stopY = (stepY > 0) ? SizeY : -1;
            int stopZ = (stepZ > 0) ? SizeZ : -1;

            // Each pass steps into the neighbouring cell across whichever boundary comes first,
            // the axis with the smallest tMax; on a tie the later of the tied axes in X, Y, Z
            // order is stepped.
            while(true)
            {
                if (tMaxX < tMaxY)
                {
                    if (tMaxX < tMaxZ)
                    {
                        x += stepX;
                        // The walk stops at the grid edge, or once the boundary just crossed lies
                        // beyond tMax; the cell entered in that step is then not collected.
                        if(x == stopX || tMaxX > tMax)
                            break;
                        tMaxX += tDeltaX;
                    }
                    else
                    {
                        z += stepZ;
                        if(z == stopZ || tMaxZ > tMax)
                            break;
                        tMaxZ += tDeltaZ;
                    }
                }
                else
                {
                    if (tMaxY < tMaxZ)
                    {
                        y+=stepY;
                        if(y == stopY || tMaxY > tMax)
                            break;
                        tMaxY += tDeltaY;
                    }
                    else
                    {
                        z += stepZ;
                        if(z == stopZ || tMaxZ > tMax)
                            break;
                        tMaxZ += tDeltaZ;
                    }
                }

                // The stop checks above keep x, y and z within the grid here.
                var cell = Grid[x, y, z];
                if (cell != null)
                {
                    intersections.UnionWith(cell.MeshIDs);
                }
            }
            return intersections;
        }

        /// <summary>
        /// Collects mesh IDs for the cells inside the bounding range of the frustum's box points.
        /// Only non-empty cells that pass the frustum test for their bounding sphere, and that are
        /// not wholly behind any floor or ceiling plane, are kept.
        /// </summary>
        public ISet<int> GetMeshIDs(ViewFrustum frustrum, List<Float4> floorAndCeiling)
        {
            var minPoint = new Double3
            {
                X = double.MaxValue,
                Y = double.MaxValue,
                Z = double.MaxValue
            };

            var maxPoint = new Double3
            {
                X = double.MinValue,
                Y = double.MinValue,
                Z = double.MinValue
            };

            // Each box point is moved from render space to site space, then to fractional cell
            // coordinates; the min and max over all points give the covered cell range.
            foreach (var point in frustrum.GetFrustrumBox())
            {
                var p = point + RenderOffset;
                minPoint.X = Math.Min(minPoint.X, (p.X - OffsetX) / CellSize);
                minPoint.Y = Math.Min(minPoint.Y, (p.Y - OffsetY) / CellSize);
                minPoint.Z = Math.Min(minPoint.Z, (p.Z - OffsetZ) / CellSize);

                maxPoint.X = Math.Max(maxPoint.X, (p.X - OffsetX) / CellSize);
                maxPoint.Y = Math.Max(maxPoint.Y, (p.Y - OffsetY) / CellSize);
                maxPoint.Z = Math.Max(maxPoint.Z, (p.Z - OffsetZ) / CellSize);
            }

            // Start indices are truncated and clamped to 0; stop indices are rounded up, clamped
            // to Size and exclusive. Cell coordinates spanning 1.3 to 4.7 visit cells 1 through 4.
            int startX = Math.Max(0, (int)minPoint.X);
            int startY = Math.Max(0, (int)minPoint.Y);
            int startZ = Math.Max(0, (int)minPoint.Z);

            int stopX = Math.Min(SizeX, (int) Math.Ceiling(maxPoint.X));
            int stopY = Math.Min(SizeY, (int) Math.Ceiling(maxPoint.Y));
            int stopZ = Math.Min(SizeZ, (int) Math.Ceiling(maxPoint.Z));

            var res = new HashSet<int>();

            for (int i = startX; i < stopX; i++)
            {
                for (int j = startY; j < stopY; j++)
                {
                    for (int k = startZ; k < stopZ; k++)
                    {
                        // A plane rejects a cell only when dot(center, normal) + W is below minus
                        // half the cell size, which for a unit-length normal is the signed
                        // distance. With size 4, a value of -2.5 rejects the cell but -1.5 keeps
                        // it.
                        var cell = Grid[i, j, k];
                        //sikre at der er indhold i cellen, at cellen overlapper det kameraet ser
                        //og at cellen ikke ligger helt bag et af gulv- og loftsplanerne
                        if (cell != null 
                        && frustrum.OffsetInside(cell.Center , CellBoundingRadius) 
                        && !floorAndCeiling.Any(plane => (((cell.Center.Dot(new Double3(plane.X, plane.Y, plane.Z)))
                        + plane.W) + CellSize * 0.5) < 0))
                        {
                            res.UnionWith(cell.MeshIDs);
                        }
                    }
                }
            }
            return res;
        }
    }
}
