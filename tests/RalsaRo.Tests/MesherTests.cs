/*
 * Checks the 2D meshers and outline helpers by summing signed triangle areas over the returned
 * index triples, which tests winding and coverage together without fixing one particular
 * triangulation. The shapes are an L-shaped concave hexagon, a 10 x 10 square and a 2 x 2 hole
 * centred in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using Xunit;

namespace RalsaRo.Tests
{
    public class MesherTests
    {
        // An L: 4 x 4 square less its upper right 2 x 2 quarter, area 12, counter-clockwise.
        static readonly Double2[] L = { new Double2(0, 0), new Double2(4, 0), new Double2(4, 2), new Double2(2, 2), new Double2(2, 4), new Double2(0, 4) };
        static readonly Double2[] Square = { new Double2(0, 0), new Double2(10, 0), new Double2(10, 10), new Double2(0, 10) };
        static readonly Double2[] Hole = { new Double2(4, 4), new Double2(6, 4), new Double2(6, 6), new Double2(4, 6) };

        /// <summary>
        /// Half the cross product of the two edges: positive when a, b, c turn counter-clockwise.
        /// </summary>
        static double SignedArea(Double2 a, Double2 b, Double2 c)
        {
            return Double2.Cross(b - a, c - a) / 2;
        }

        static List<double> TriangleAreas(IList<Double2> points, int[] indices)
        {
            Assert.Equal(0, indices.Length % 3);
            return Enumerable.Range(0, indices.Length / 3)
                .Select(t => SignedArea(points[indices[t * 3]], points[indices[t * 3 + 1]], points[indices[t * 3 + 2]])).ToList();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Mesher2DCutsAConcavePolygonIntoClockwiseTrianglesOfTheOriginalPoints(bool clockwise)
        {
            // Whatever the input winding, all four triangles (six vertices give 6 - 2) come back
            // clockwise, summing to -12, the L's area with the sign flipped.
            var points = clockwise ? L.Reverse().ToArray() : L;
            var areas = TriangleAreas(points, new Mesher2D().CreateMesh(points));
            Assert.Equal(4, areas.Count);
            Assert.All(areas, a => Assert.True(a < 0));
            Assert.Equal(-12, areas.Sum(), 9);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Mesher2DHoleLeavesTheHoleOut(bool clockwise)
        {
            var outer = clockwise ? Square.Reverse().ToList() : Square.ToList();
            var mesh = new Mesher2DHole().CreateMesh(outer, new List<List<Double2>> { Hole.ToList() });
            // Hole indices continue after the outer points, so areas are taken over the
            // concatenated list; 100 - 4 = 96, in one winding whichever way the outer ring runs.
            var areas = TriangleAreas(outer.Concat(Hole).ToList(), mesh);
            Assert.Equal(96, Math.Abs(areas.Sum()), 9);
            Assert.True(areas.All(a => a > 0) || areas.All(a => a < 0));
        }

        [Fact]
        public void Mesher2DLibTessFillsByEvenOddNesting()
        {
            var island = new[] { new Double2(4.5, 4.5), new Double2(5.5, 4.5), new Double2(5.5, 5.5), new Double2(4.5, 5.5) };
            // Even-odd nesting: the square is filled, the reversed hole inside it is empty, and
            // the 1 x 1 island inside the hole is filled again, so 100 - 4 + 1 = 97, all
            // counter-clockwise.
            var contours = new List<List<Double2>> { Square.ToList(), Hole.Reverse().ToList(), island.ToList() };
            var mesh = Mesher2DLibTess.Triangulate(contours);
            var areas = TriangleAreas(contours.SelectMany(c => c).ToList(), mesh);
            Assert.Equal(97, areas.Sum(), 6);
            Assert.All(areas, a => Assert.True(a > 0));
        }

        [Fact]
        public void Mesher2DLibTessTriangulatesContoursInAVerticalPlane()
        {
            // The L lifted into the plane y = 3; since signs mean nothing in 3D, area is summed
            // from cross-product lengths.
            var wall = L.Select(p => new Double3(p.X, 3, p.Y)).ToList();
            var mesh = Mesher2DLibTess.Triangulate(new List<List<Double3>> { wall });
            double area = 0;
            for (int i = 0; i < mesh.Length; i += 3)
                area += Double3.Cross(wall[mesh[i + 1]] - wall[mesh[i]], wall[mesh[i + 2]] - wall[mesh[i]]).Length() / 2;
            Assert.Equal(4 * 3, mesh.Length);
            Assert.Equal(12, area, 5);
        }

        [Fact]
        public void LinesToPolygonsJoinsSegmentsInAnyDirection()
        {
            // Six segments with three given end-to-start; the joined ring starts at 0 0 and runs
            // clockwise, the reverse of the L.
            var lines = new List<Double2> { L[0], L[1], L[2], L[1], L[2], L[3], L[4], L[3], L[4], L[5], L[0], L[5] };
            var polygons = Geometry2DUtils.LinesToPolygons(lines);
            Assert.Equal("0 0 | 0 4 | 2 4 | 2 2 | 4 2 | 4 0", string.Join(" | ", Assert.Single(polygons)));
        }

        [Fact]
        public void GetOutlineFollowsTheConcaveEdgesNotTheHull()
        {
            // Consecutive edges of the closed L; the expected outline keeps the reflex corner 2 2,
            // which a convex hull would cut off.
            var lines = new List<Double2>();
            for (int i = 0; i < L.Length; i++)
            {
                lines.Add(L[i]);
                lines.Add(L[(i + 1) % L.Length]);
            }
            var outline = Geometry2DUtils.GetOutline(lines);
            Assert.Equal("0 0 | 4 0 | 4 2 | 2 2 | 2 4 | 0 4", string.Join(" | ", outline));
        }
    }
}
