using System.Collections.Generic;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;

namespace Common.AR
{
    /// <summary>
    /// A flat surface the AR session found (a floor or a wall), in model space: its centre, its size along its own axes,
    /// its normal and the triangles that fill its outline (a fan around the centre, three points each).
    /// </summary>
    public class ARPlane
    {
        public Double3 Center { get; set; }

        public Double2 Extents { get; set; }

        public Double3 Normal { get; set; }

        public List<Float3> BoundaryTriangles { get; set; } = new List<Float3>();
    }
}
