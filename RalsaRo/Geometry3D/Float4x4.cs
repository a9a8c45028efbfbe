/*
 * Single-precision 4x4 matrix, built from a Double4x4 or by identity, translation, scaling and
 * axis-rotation creators, with a written-out product and a point transform. Products compose left
 * to right as in Double4x4, so a * b applies a first.
 */
namespace RalsaRo.Geometry3D
{
    // Row-major, acting on row vectors (v * M), as Double4x4
    public struct Float4x4
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Float4x4(Double4x4 m)
        {
            // Each element is narrowed to float, which loses precision; values beyond the float
            // range become infinity.
            M11 = (float)m.M11; M12 = (float)m.M12; M13 = (float)m.M13; M14 = (float)m.M14;
            M21 = (float)m.M21; M22 = (float)m.M22; M23 = (float)m.M23; M24 = (float)m.M24;
            M31 = (float)m.M31; M32 = (float)m.M32; M33 = (float)m.M33; M34 = (float)m.M34;
            M41 = (float)m.M41; M42 = (float)m.M42; M43 = (float)m.M43; M44 = (float)m.M44;
        }

        public static Float4x4 Identity
        {
            // The initializer starts from an all-zero struct, so only the diagonal needs setting.
            get { return new Float4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        public static Float4x4 CreateTranslation(Float3 t)
        {
            // Starting from Identity leaves only the last row, the translation, to set.
            var m = Identity;
            m.M41 = t.X;
            m.M42 = t.Y;
            m.M43 = t.Z;
            return m;
        }

        public static Float4x4 CreateScaling(Float3 s)
        {
            return new Float4x4 { M11 = s.X, M22 = s.Y, M33 = s.Z, M44 = 1 };
        }

        /// <summary>
        /// Rotation about an axis through the origin, with the angle in radians; the axis is
        /// normalized, so its length does not matter.
        /// </summary>
        public static Float4x4 CreateAxisRotation(float angle, Float3 axis)
        {
            var a = Float3.Normalize(axis);
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            float t = 1 - c;
            // An angle of pi/2 about (0, 0, 1) gives M11 = M22 ≈ 0, M12 = 1 and M21 = -1, so the
            // row vector (1, 0, 0) maps to about (0, 1, 0).
            return new Float4x4
            {
                M11 = t * a.X * a.X + c, M12 = t * a.X * a.Y + s * a.Z, M13 = t * a.X * a.Z - s * a.Y,
                M21 = t * a.X * a.Y - s * a.Z, M22 = t * a.Y * a.Y + c, M23 = t * a.Y * a.Z + s * a.X,
                M31 = t * a.X * a.Z + s * a.Y, M32 = t * a.Y * a.Z - s * a.X, M33 = t * a.Z * a.Z + c,
                M44 = 1
            };
        }

        public static Float4x4 operator *(Float4x4 a, Float4x4 b)
        {
            // Element Mij is row i of a times column j of b.
            return new Float4x4
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
                M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
                M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
                M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
                M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
                M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
                M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
                M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44
            };
        }

        public Float3 TransformCoordinate(Float3 v)
        {
            // As in Double4x4, the fourth column gives w for the perspective divide, and w is 1
            // for affine matrices.
            float w = 1f / (v.X * M14 + v.Y * M24 + v.Z * M34 + M44);
            return new Float3(
                (v.X * M11 + v.Y * M21 + v.Z * M31 + M41) * w,
                (v.X * M12 + v.Y * M22 + v.Z * M32 + M42) * w,
                (v.X * M13 + v.Y * M23 + v.Z * M33 + M43) * w);
        }
    }
}
