/*
 * Data holder for a detected plane: centre, two-dimensional extents, normal, and a list of points
 * for its boundary triangles, empty by default.
 */
using System.Collections.Generic;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    public class ARPlane
    {
        public Double3 Center { get; set; }

        public Double2 Extents { get; set; }

        public Double3 Normal { get; set; }

        public List<Float3> BoundaryTriangles { get; set; } = new List<Float3>();
    }
}
