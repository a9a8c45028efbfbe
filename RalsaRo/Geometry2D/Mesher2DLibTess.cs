/*
 * Triangulates contours with LibTessDotNet and returns, for each output polygon, the indices of
 * input vertices. Each vertex's Data holds its running position across all contours, so the
 * indices address the contours concatenated in order. The winding rule, even-odd by default,
 * decides which regions are filled.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Geometry3D;
using LibTessDotNet;

namespace RalsaRo.Geometry2D
{
    public class Mesher2DLibTess
    {
        /// <summary>
        /// Runs when the tessellator creates a vertex where edges cross. The new vertex takes the
        /// first source vertex's Data, so its output index refers to an existing input vertex.
        /// </summary>
        static object VertexCombine(Vec3 position, object[] data, float[] weights)
        {
            if (data.Length > 0) return data[0];
            return null;
        }

        /// <summary>
        /// 2D overload: lifts the points to z = 0 and triangulates with polygon size 3.
        /// </summary>
        public static int[] Triangulate(List<List<Double2>> contours, WindingRule windingRule = WindingRule.EvenOdd)
        {
            return Triangulate(
                contours
                .Select(x => x
                .Select(y => new Double3(y.X, y.Y, 0))
                .ToList())
                .ToList(),
                windingRule);
        }

        public static int[] Triangulate(List<List<Double3>> contours, WindingRule windingRule = WindingRule.EvenOdd)
        {
            return Tesselate(contours, 3, windingRule);
        }

        public static int[] Tesselate(List<List<Double3>> contours, int polySize, WindingRule windingRule = WindingRule.EvenOdd)
        {
            var tess = ContourToTess(contours);
            tess.Tessellate(windingRule, ElementType.Polygons, polySize, VertexCombine);
            return TessToIndices(tess);
        }

        static Tess ContourToTess(List<List<Double3>> contours)
        {
            var tess = new Tess();
            var rawId = 0;

            // All coordinates are shifted by the first point of the first non-empty contour before
            // the float cast. Values near that point stay small and keep float precision, and the
            // output indices are unaffected.
            var firstPoint = false;
            double firstX = 0;
            double firstY = 0;
            double firstZ = 0;
            foreach (var contour in contours)
            {
                var vertices = new ContourVertex[contour.Count];

                if (firstPoint == false && vertices.Length > 0)
                {
                    firstPoint = true;
                    firstX = contour[0].X;
                    firstY = contour[0].Y;
                    firstZ = contour[0].Z;
                }

                for (var i = 0; i < vertices.Length; i++)
                {
                    vertices[i].Position.X = (float)(contour[i].X - firstX);
                    vertices[i].Position.Y = (float)(contour[i].Y - firstY);
                    vertices[i].Position.Z = (float)(contour[i].Z - firstZ);
                    vertices[i].Data = rawId++;
                }

                tess.AddContour(vertices);
            }

            return tess;
        }

        static int[] TessToIndices(Tess tess)
        {
            // When there are no output polygons, the result is an empty array.
            if (tess.ElementCount == 0) return new int[0];

            var indices = new int[tess.Elements.Length];
            for (var i = 0; i < tess.Elements.Length; ++i)
            {
                var index = tess.Elements[i];
                // Entries of -1 are passed through unchanged; every other entry is mapped back to
                // the input index stored in Data.
                indices[i] = index == -1 ? -1 : (int)tess.Vertices[index].Data;
            }
            return indices;
        }
    }
}
