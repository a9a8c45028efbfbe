/*
 * A mutable three-component float vector value type with arithmetic operators, exact equality,
 * swizzle accessors, geometric helpers and text formatting and parsing. The swizzle properties
 * build new Float2 or Float3 values from reordered or repeated components, and only the Float2
 * pairs of two distinct components can also write back into this vector. ToString and Parse both
 * go through Globals.nfi, and Parse accepts the space-separated form ToString writes. Because it
 * is a struct with public fields, each copy is independent, so instance methods that mutate, such
 * as Normalize(), change only the variable they are called on.
 */
using RalsaRo.Geometry2D;

namespace RalsaRo.Geometry3D
{
    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Builds a new value on each access instead of sharing a static instance.
        /// </summary>
        public static Float3 Zero { get { return new Float3(0, 0, 0); } }

        public override string ToString()
        {
            // Components are joined by single spaces, which is one of the separators Parse splits
            // on.
            return X.ToString(Globals.nfi) + " " + Y.ToString(Globals.nfi) + " " + Z.ToString(Globals.nfi);
        }


        public string ToString(string format)
        {
            return X.ToString(format, Globals.nfi) + " " + Y.ToString(format, Globals.nfi) + " " + Z.ToString(format, Globals.nfi);
        }

        public Double3 ToDouble3()
        {
            return new Double3(X, Y, Z);
        }

        // X
        [RPC.NoAngular] public Float2 XY { get { return new Float2(X, Y); } set { X = value.X; Y = value.Y; } }
        /// <summary>
        /// The setter maps value.X to X and value.Y to Z, so setting XZ to (1,2) on (5,6,7) gives
        /// (1,6,2).
        /// </summary>
        [RPC.NoAngular] public Float2 XZ { get { return new Float2(X, Z); } set { X = value.X; Z = value.Y; } }

        //Y
        [RPC.NoAngular] public Float2 YX { get { return new Float2(Y, X); } set { Y = value.X; X = value.Y; } }
        [RPC.NoAngular] public Float2 YZ { get { return new Float2(Y, Z); } set { Y = value.X; Z = value.Y; } }

        // Z
        [RPC.NoAngular] public Float2 ZX { get { return new Float2(Z, X); } set { Z = value.X; X = value.Y; } }
        [RPC.NoAngular] public Float2 ZY { get { return new Float2(Z, Y); } set { Z = value.X; Y = value.Y; } }

        // X
        [RPC.NoAngular] public Float2 XX { get { return new Float2(X, X); } }

        // Y
        [RPC.NoAngular] public Float2 YY { get { return new Float2(Y, Y); } }

        //Z
        [RPC.NoAngular] public Float2 ZZ { get { return new Float2(Z, Z); } }

        /// <summary>
        /// Returns a copy equal to this vector; the others permute or repeat components, so ZYX of
        /// (1,2,3) is (3,2,1).
        /// </summary>
        [RPC.NoAngular] public Float3 XYZ { get { return new Float3(X, Y, Z); } }
        [RPC.NoAngular] public Float3 XZY { get { return new Float3(X, Z, Y); } }

        [RPC.NoAngular] public Float3 YZX { get { return new Float3(Y, Z, X); } }
        [RPC.NoAngular] public Float3 YXZ { get { return new Float3(Y, X, Z); } }

        [RPC.NoAngular] public Float3 ZXY { get { return new Float3(Z, X, Y); } }
        [RPC.NoAngular] public Float3 ZYX { get { return new Float3(Z, Y, X); } }


        [RPC.NoAngular] public Float3 XXY { get { return new Float3(X, X, Y); } }
        [RPC.NoAngular] public Float3 XYX { get { return new Float3(X, Y, X); } }
        [RPC.NoAngular] public Float3 YXX { get { return new Float3(Y, X, X); } }

        [RPC.NoAngular] public Float3 XXZ { get { return new Float3(X, X, Z); } }
        [RPC.NoAngular] public Float3 XZX { get { return new Float3(X, Z, X); } }
        [RPC.NoAngular] public Float3 ZXX { get { return new Float3(Z, X, X); } }


        [RPC.NoAngular] public Float3 YYX { get { return new Float3(Y, Y, X); } }
        [RPC.NoAngular] public Float3 YXY { get { return new Float3(Y, X, Y); } }
        [RPC.NoAngular] public Float3 XYY { get { return new Float3(X, Y, Y); } }


        [RPC.NoAngular] public Float3 YYZ { get { return new Float3(Y, Y, Z); } }
        [RPC.NoAngular] public Float3 YZY { get { return new Float3(Y, Z, Y); } }
        [RPC.NoAngular] public Float3 ZYY { get { return new Float3(Z, Y, Y); } }


        [RPC.NoAngular] public Float3 ZZX { get { return new Float3(Z, Z, X); } }
        [RPC.NoAngular] public Float3 ZXZ { get { return new Float3(Z, X, Z); } }
        [RPC.NoAngular] public Float3 XZZ { get { return new Float3(X, Z, Z); } }

        [RPC.NoAngular] public Float3 ZZY { get { return new Float3(Z, Z, Y); } }
        [RPC.NoAngular] public Float3 ZYZ { get { return new Float3(Z, Y, Z); } }
        [RPC.NoAngular] public Float3 YZZ { get { return new Float3(Y, Z, Z); } }

        #region operator
        public static Float3 operator +(Float3 a, Float3 b)
        {
            return new Float3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Float3 operator -(Float3 a, Float3 b)
        {
            return new Float3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Float3 operator -(Float3 a)
        {
            return new Float3(-a.X, -a.Y, -a.Z);
        }

        /// <summary>
        /// Adds the scalar to every component, so (1,2,3) + 1 gives (2,3,4).
        /// </summary>
        public static Float3 operator +(Float3 a, float s)
        {
            return new Float3(a.X + s, a.Y + s, a.Z + s);
        }

        public static Float3 operator -(Float3 a, float s)
        {
            return new Float3(a.X - s, a.Y - s, a.Z - s);
        }

        public static Float3 operator *(Float3 a, float s)
        {
            return new Float3(a.X * s, a.Y * s, a.Z * s);
        }

        /// <summary>
        /// Lets the scalar stand on either side of the multiplication with the same result.
        /// </summary>
        public static Float3 operator *(float s, Float3 a)
        {
            return new Float3(a.X * s, a.Y * s, a.Z * s);
        }

        public override bool Equals(object o)
        {
            // Null and boxed values of any other type give false before the cast is tried.
            if (!(o is Float3))
                return false;
            return this == (Float3)o;
        }

        public static bool operator ==(Float3 c0, Float3 c1)
        {
            // Exact float comparison with no tolerance: a NaN component makes == false and != true
            // even for a vector compared with itself, while 0 and -0 compare equal.
            return c0.X == c1.X && c0.Y == c1.Y && c0.Z == c1.Z;
        }

        public static bool operator !=(Float3 c0, Float3 c1)
        {
            return c0.X != c1.X || c0.Y != c1.Y || c0.Z != c1.Z;
        }

        public override int GetHashCode()
        {
            // XOR ignores component order, so (1,2,3) and (3,2,1) share a hash, and two equal
            // components cancel each other out.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }
        #endregion //operator





        public float LengthSq()
        {
            // Skips the square root, which is enough for comparing lengths.
            return X * X + Y * Y + Z * Z;
        }

        public float Length()
        {
            // Squares are summed in float before widening, so very large components can overflow
            // to infinity before the root is taken.
            return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float Dist(Float3 v)
        {
            return (v - this).Length();
        }

        public float Dot(Float3 v)
        {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        /// <summary>
        /// Right-handed: Cross((1,0,0),(0,1,0)) works out to (0,0,1).
        /// </summary>
        public static Float3 Cross(Float3 a, Float3 b)
        {
            return new Float3(-a.Z * b.Y + a.Y * b.Z, a.Z * b.X - a.X * b.Z, -a.Y * b.X + a.X * b.Y);
        }

        /// <summary>
        /// a and b arrive as copies, so the same variable can be passed as an input and as result
        /// without corrupting the later components.
        /// </summary>
        public static void Cross(Float3 a, Float3 b, ref Float3 result)
        {
            result.X = -a.Z * b.Y + a.Y * b.Z;
            result.Y = a.Z * b.X - a.X * b.Z;
            result.Z = -a.Y * b.X + a.X * b.Y;
        }

        public static float Dot(Float3 v1, Float3 v2)
        {
            return v1.Dot(v2);
        }

        public static Float3 Normalize(Float3 v)
        {
            // A zero-length vector makes inv infinite, and 0 times infinity gives NaN components;
            // (3,0,4) has length 5 and becomes (0.6,0,0.8).
            float inv = 1f / v.Length();
            return new Float3(v.X * inv, v.Y * inv, v.Z * inv);
        }

        /// <summary>
        /// Mutates this variable and returns a copy; when it is called on a copy, such as a swizzle
        /// result, the change is lost.
        /// </summary>
        public Float3 Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
            return this;
        }

        public static Float3 Lerp(Float3 v1, Float3 v2, float t)
        {
            // t is not clamped, so values outside 0 to 1 extrapolate; t = 0.25 between (0,0,0) and
            // (4,8,0) gives (1,2,0).
            return v1 * (1f - t) + v2 * t;
        }

        public static Float3 Min(Float3 v1, Float3 v2)
        {
            // Works per component, so the result can differ from both inputs: Min((1,5,0),(3,2,0))
            // is (1,2,0).
            return new Float3(System.Math.Min(v1.X, v2.X), System.Math.Min(v1.Y, v2.Y), System.Math.Min(v1.Z, v2.Z));
        }

        public static Float3 Max(Float3 v1, Float3 v2)
        {
            return new Float3(System.Math.Max(v1.X, v2.X), System.Math.Max(v1.Y, v2.Y), System.Math.Max(v1.Z, v2.Z));
        }


        public bool IsValid()
        {
            // A component counts as valid only when it is finite.
            bool a = float.IsNaN(X) || float.IsInfinity(X);
            bool b = float.IsNaN(Y) || float.IsInfinity(Y);
            bool c = float.IsNaN(Z) || float.IsInfinity(Z);
            return !a && !b && !c;
        }


        #region parsing
        /// <summary>
        /// Comma, carriage return, tab and space; with RemoveEmptyEntries, runs such as ", " count
        /// as a single break.
        /// </summary>
        static char[] Separators = new char[] { ',', '\r', '\t', ' ' };
        public static Float3 Parse(string s)
        {
            try
            {
                Float3 v = new Float3();
                // Only the first three parts are read, so "1 2 3 4" parses as (1,2,3).
                var parts = s.Split(Separators, System.StringSplitOptions.RemoveEmptyEntries);
                v.X = float.Parse(parts[0], Globals.nfi);
                v.Y = float.Parse(parts[1], Globals.nfi);
                v.Z = float.Parse(parts[2], Globals.nfi);
                return v;
            }
            catch { }
            // Any failure above, such as a null string, fewer than three parts or a bad number, is
            // caught and reported as this ArgumentException, and the original exception is not
            // kept.
            throw new System.ArgumentException("Can not convert '" + s + "' to type Float3");
        }
        #endregion //parsing
    }
}
