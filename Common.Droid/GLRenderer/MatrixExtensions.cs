/*
 * Converts the geometry library's matrices to OpenTK ones by copying each element to the same row
 * and column.
 */
using OpenTK;
using RalsaRo.Geometry3D;

namespace Common.Droid.GLRenderer
{
    public static class MatrixExtensions
    {
        public static Matrix4 ToMatrix(this Double4x4 m)
        {
            // Each double is narrowed to float, so precision beyond about seven significant digits
            // is lost.
            return new Matrix4(
                (float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);
        }

        public static Matrix4 ToMatrix(this Float4x4 m)
        {
            return new Matrix4(
                m.M11, m.M12, m.M13, m.M14,
                m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34,
                m.M41, m.M42, m.M43, m.M44);
        }

        public static Matrix3 ToMatrix(this RalsaRo.Geometry2D.Float3x3 m)
        {
            return new Matrix3(
                m.M11, m.M12, m.M13,
                m.M21, m.M22, m.M23,
                m.M31, m.M32, m.M33);
        }
    }
}
