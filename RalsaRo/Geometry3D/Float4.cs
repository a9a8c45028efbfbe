/*
 * Four-float vector with exact component equality, an XYZ projection that drops W, and an
 * invariant-culture text form that Parse reads back from ToString.
 */
namespace RalsaRo.Geometry3D
{
    public struct Float4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Float4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Float4 Zero { get { return new Float4(0, 0, 0, 0); } }

        public override string ToString()
        {
            return X.ToString(Globals.nfi) + " " + Y.ToString(Globals.nfi) + " " + Z.ToString(Globals.nfi) + " " + W.ToString(Globals.nfi);
        }

        [RPC.NoAngular] public Float3 XYZ { get { return new Float3(X, Y, Z); } }

        #region operator
        public override bool Equals(object o)
        {
            if (!(o is Float4))
                return false;
            return this == (Float4)o;
        }

        public static bool operator ==(Float4 c0, Float4 c1)
        {
            // Comparison is exact: 0 and -0 compare equal, and a NaN component makes a value
            // unequal to itself.
            return c0.X == c1.X && c0.Y == c1.Y && c0.Z == c1.Z && c0.W == c1.W;
        }

        public static bool operator !=(Float4 c0, Float4 c1)
        {
            return !(c0 == c1);
        }

        public override int GetHashCode()
        {
            // XOR ignores component order, so (1, 2, 0, 0) and (2, 1, 0, 0) share a hash.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
        }
        #endregion //operator

        #region parsing
        static char[] Separators = new char[] { ',', '\r', '\t', ' ' };
        public static Float4 Parse(string s)
        {
            try
            {
                Float4 v = new Float4();
                // Only the first four parts are read and any extra ones are ignored; fewer parts
                // or a bad number throw here and end in the ArgumentException below.
                var parts = s.Split(Separators, System.StringSplitOptions.RemoveEmptyEntries);
                v.X = float.Parse(parts[0], Globals.nfi);
                v.Y = float.Parse(parts[1], Globals.nfi);
                v.Z = float.Parse(parts[2], Globals.nfi);
                v.W = float.Parse(parts[3], Globals.nfi);
                return v;
            }
            catch { }
            throw new System.ArgumentException("Can not convert '" + s + "' to type Float4");
        }
        #endregion //parsing
    }
}
