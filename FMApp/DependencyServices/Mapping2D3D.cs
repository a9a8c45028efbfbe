/*
 * Maps drawing coordinates to model positions and back using an origin and two axis vectors taken
 * from the transformation. To3D computes origin + u·x + v·y, and To2D and To2DHeading invert that
 * map through Solve, which needs u and v to be non-parallel.
 */
using System;
using FM.Service;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;

namespace FMApp.DependencyServices
{
    public class Mapping2D3D
    {
        readonly Double3 origin, u, v;

        public Mapping2D3D(ViewUVTransformation transformation)
        {
            origin = ToDouble3(transformation.Origin);
            u = ToDouble3(transformation.UVec);
            v = ToDouble3(transformation.VVec);
        }

        static Double3 ToDouble3(ViewUVTransformationVec3 vec) => new Double3(vec.X, vec.Y, vec.Z);

        public Double3 To3D(Double2 point) => origin + u * point.X + v * point.Y;

        public Double2 To2D(Double3 position) => Solve(position - origin);

        // The drawing point whose place in the model is nearest the given one (u and v need not be orthogonal).
        Double2 Solve(Double3 d)
        {
            double uu = u.Dot(u), uv = u.Dot(v), vv = v.Dot(v);
            double du = u.Dot(d), dv = v.Dot(d);
            var det = uu * vv - uv * uv;
            return new Double2((du * vv - dv * uv) / det, (dv * uu - du * uv) / det);
        }

        public double To2DHeading(Double3 direction)
        {
            var d = Solve(direction);
            // Solve(u) gives (1, 0), so a direction along u yields Atan2(1, 0) = 90 degrees, and a
            // direction along v yields 0.
            return Math.Atan2(d.X, d.Y) * 180 / Math.PI;
        }
    }
}
