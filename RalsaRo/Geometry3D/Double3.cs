/*
 * Represents a 3D vector of doubles as a mutable struct with public X, Y and Z fields. Swizzle
 * properties build reordered 2- and 3-component copies, and the 2-component ones with distinct
 * letters can also write back into the named fields. Operators and static helpers do
 * component-wise arithmetic, exact equality, length, dot and cross products, normalization and
 * interpolation, while Parse and ToString convert to and from separated text.
 */
using RalsaRo.RPC;
using RalsaRo;
using System;

namespace RalsaRo.Geometry3D
{
	public struct Double3
	{
		public double X, Y, Z;

		public Double3(double x, double y, double z)
		{ 
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public static Double3 Zero
		{
			get { return new Double3(0, 0, 0); }
		}

		public static Double3 NegativeInfinity
		{
			get { return new Double3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity); }
		}

		public static Double3 PositiveInfinity
		{
			get { return new Double3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity); }
		}

		public override string ToString()
		{
			return this.X.ToString(Globals.nfi) + " " + this.Y.ToString(Globals.nfi) + " " + this.Z.ToString(Globals.nfi);
		}

		public string ToString(string format)
		{
			return this.X.ToString(format, Globals.nfi) + " " + this.Y.ToString(format, Globals.nfi) + " " + this.Z.ToString(format, Globals.nfi);
		}

		/// <summary>
		/// Narrows each component to float precision; values beyond the float range become
		/// infinities.
		/// </summary>
		public Float3 ToFloat3()
		{
			return new Float3((float)this.X, (float)this.Y, (float)this.Z);
		}

		/// <summary>
		/// Setters write value.X to the first named component and value.Y to the second, so on a
		/// variable v, v.ZX = (1, 2) sets Z to 1 and X to 2.
		/// </summary>
		[NoAngular]
		public Geometry2D.Double2 XY
		{
			get { return new Geometry2D.Double2(X, Y); }
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		[NoAngular]
		public Geometry2D.Double2 XZ
		{
			get { return new Geometry2D.Double2(X, Z); }
			set
			{
				X = value.X;
				Z = value.Y;
			}
		}

		[NoAngular]
		public Geometry2D.Double2 YX
		{
			get { return new Geometry2D.Double2(Y, X); }
			set
			{
				Y = value.X;
				X = value.Y;
			}
		}

		[NoAngular]
		public Geometry2D.Double2 YZ
		{
			get { return new Geometry2D.Double2(Y, Z); }
			set
			{
				Y = value.X;
				Z = value.Y;
			}
		}

		[NoAngular]
		public Geometry2D.Double2 ZX
		{
			get { return new Geometry2D.Double2(Z, X); }
			set
			{
				Z = value.X;
				X = value.Y;
			}
		}

		[NoAngular]
		public Geometry2D.Double2 ZY
		{
			get { return new Geometry2D.Double2(Z, Y); }
			set
			{
				Z = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// Repeated-component swizzles have no setter, because both halves would target the same
		/// field.
		/// </summary>
		[NoAngular]
		public Geometry2D.Double2 XX
		{
			get { return new Geometry2D.Double2(X, X); }
		}

		[NoAngular]
		public Geometry2D.Double2 YY
		{
			get { return new Geometry2D.Double2(Y, Y); }
		}

		[NoAngular]
		public Geometry2D.Double2 ZZ
		{
			get { return new Geometry2D.Double2(Z, Z); }
		}

		/// <summary>
		/// The three-component swizzles return reordered copies and have no setters; XYZ is a plain
		/// copy of this vector.
		/// </summary>
		[NoAngular]
		public Double3 XYZ
		{
			get { return new Double3(X, Y, Z); }
		}

		[NoAngular]
		public Double3 XZY
		{
			get { return new Double3(X, Z, Y); }
		}

		[NoAngular]
		public Double3 YZX
		{
			get { return new Double3(Y, Z, X); }
		}

		[NoAngular]
		public Double3 YXZ
		{
			get { return new Double3(Y, X, Z); }
		}

		[NoAngular]
		public Double3 ZXY
		{
			get { return new Double3(Z, X, Y); }
		}

		[NoAngular]
		public Double3 ZYX
		{
			get { return new Double3(Z, Y, X); }
		}

		[NoAngular]
		public Double3 XXY
		{
			get { return new Double3(X, X, Y); }
		}

		[NoAngular]
		public Double3 XYX
		{
			get { return new Double3(X, Y, X); }
		}

		[NoAngular]
		public Double3 YXX
		{
			get { return new Double3(Y, X, X); }
		}

		[NoAngular]
		public Double3 XXZ
		{
			get { return new Double3(X, X, Z); }
		}

		[NoAngular]
		public Double3 XZX
		{
			get { return new Double3(X, Z, X); }
		}

		[NoAngular]
		public Double3 ZXX
		{
			get { return new Double3(Z, X, X); }
		}


		[NoAngular]
		public Double3 YYX
		{
			get { return new Double3(Y, Y, X); }
		}

		[NoAngular]
		public Double3 YXY
		{
			get { return new Double3(Y, X, Y); }
		}

		[NoAngular]
		public Double3 XYY
		{
			get { return new Double3(X, Y, Y); }
		}

		[NoAngular]
		public Double3 YYZ
		{
			get { return new Double3(Y, Y, Z); }
		}

		[NoAngular]
		public Double3 YZY
		{
			get { return new Double3(Y, Z, Y); }
		}

		[NoAngular]
		public Double3 ZYY
		{
			get { return new Double3(Z, Y, Y); }
		}

		[NoAngular]
		public Double3 ZZX
		{
			get { return new Double3(Z, Z, X); }
		}

		[NoAngular]
		public Double3 ZXZ
		{
			get { return new Double3(Z, X, Z); }
		}

		[NoAngular]
		public Double3 XZZ
		{
			get { return new Double3(X, Z, Z); }
		}

		[NoAngular]
		public Double3 ZZY
		{
			get { return new Double3(Z, Z, Y); }
		}

		[NoAngular]
		public Double3 ZYZ
		{
			get { return new Double3(Z, Y, Z); }
		}

		[NoAngular]
		public Double3 YZZ
		{
		    get { return new Double3(Y, Z, Z); }
		}

		// ----------------- OPERATORS -------------------

		public static Double3 operator +(Double3 a, Double3 b)
		{
			return new Double3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Double3 operator -(Double3 a, Double3 b)
		{
			return new Double3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Double3 operator -(Double3 a)
		{
			return new Double3(-a.X, -a.Y, -a.Z);
		}

		/// <summary>
		/// Adds the scalar to every component: (1,2,3) + 1 is (2,3,4).
		/// </summary>
		public static Double3 operator +(Double3 a, double s)
		{
			return new Double3(a.X + s, a.Y + s, a.Z + s);
		}

		public static Double3 operator -(Double3 a, double s)
		{
			return new Double3(a.X - s, a.Y - s, a.Z - s);
		}

		public static Double3 operator *(Double3 a, double s)
		{
			return new Double3(a.X * s, a.Y * s, a.Z * s);
		}

		public static Double3 operator *(double s, Double3 a)
		{
			return new Double3(a.X * s, a.Y * s, a.Z * s);
		}
		/// <summary>
		/// Comparison is exact per component, so vectors that differ only by rounding are unequal,
		/// and a NaN component makes a vector unequal even to itself.
		/// </summary>
		public override bool Equals(object o)
		{
			if (!(o is Double3))
				return false;
			return this == (Double3)o;
		}

		public static bool operator ==(Double3 c0, Double3 c1)
		{
			return (c0.X == c1.X) && (c0.Y == c1.Y) && (c0.Z == c1.Z);
		}

		public static bool operator !=(Double3 c0, Double3 c1)
		{
			return !(c0.X == c1.X && c0.Y == c1.Y && c0.Z == c1.Z);
		}

		// ----------------- METHODS -------------------

		public override int GetHashCode()
		{
			// The XOR does not depend on component order, so (1,2,3) and (3,2,1) hash the same.
			return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode();
		}

		/// <summary>
		/// Performs a squared length.
		/// </summary>
		public double LengthSq()
		{
			return (this.X * this.X + this.Y * this.Y + this.Z * this.Z);
		}

		/// <summary>
		/// Performs a length.
		/// </summary>
		public double Length()
		{
			return Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
		}

		public double Dist(Double3 v)
		{
			return (v - this).Length();
		}

		/// <summary>
		/// Performs a dot product.
		/// </summary>
		public double Dot(Double3 v)
		{
			return this.X * v.X + this.Y * v.Y + this.Z * v.Z;
		}

		/// <summary>
		/// Performs a cross product.
		/// </summary>
		public static Double3 Cross(Double3 a, Double3 b)
		{
			// Equals (aY*bZ - aZ*bY, aZ*bX - aX*bZ, aX*bY - aY*bX) and is right-handed:
			// Cross((1,0,0), (0,1,0)) gives (0,0,1).
			return new Double3(-a.Z * b.Y + a.Y * b.Z,
				a.Z * b.X - a.X * b.Z,
				-a.Y * b.X + a.X * b.Y);
		}


		/// <summary>
		/// Performs a cross product.
		/// </summary>
		public static void Cross(Double3 a, Double3 b, ref Double3 result)
		{
			// a and b are passed by value as copies, so result may be the same variable as either
			// input without corrupting the later components.
			result.X = -a.Z * b.Y + a.Y * b.Z;
			result.Y = a.Z * b.X - a.X * b.Z;
			result.Z = -a.Y * b.X + a.X * b.Y;
		}

		/// <summary>
		/// Performs a dot product.
		/// </summary>
		public static double Dot(Double3 v1, Double3 v2)
		{
			return v1.Dot(v2);
		}

		/// <summary>
		/// Normalizes this normal.
		/// </summary>
		public static Double3 Normalize(Double3 v)
		{
			// A zero-length vector gives n = infinity, and 0 * infinity is NaN, so all three
			// components come back NaN; IsValid detects this.
			var n = 1.0 / v.Length();
			return new Double3(v.X * n, v.Y * n, v.Z * n);
		}

		/// <summary>
		/// Normalizes this normal.
		/// </summary>
		public Double3 Normalize()
		{
			// Scales this variable in place and also returns the new value; when called on a copy,
			// such as a value read from a property, only the copy changes.
			var n = 1.0 / this.Length();
			this.X *= n;
			this.Y *= n;
			this.Z *= n;
			return this;
		}

		/// <summary>
		/// Performs a linear interpolation.
		/// </summary>
		public static Double3 Lerp(Double3 v1, Double3 v2, double t)
		{
			// t is not clamped: t = 0 gives v1 and t = 1 gives v2. Lerp((0,0,0), (2,4,6), 0.25)
			// gives (0.5,1,1.5), and values outside 0..1 extrapolate.
			return v1 * (1 - t) + v2 * t;
		}

		/// <summary>
		/// Performs a component-wise minimum.
		/// </summary>
		public static Double3 Min(Double3 v1, Double3 v2)
		{
			return new Double3(Math.Min(v1.X, v2.X), Math.Min(v1.Y, v2.Y), Math.Min(v1.Z, v2.Z));
		}

		/// <summary>
		/// Performs a component-wise maximum.
		/// </summary>
		public static Double3 Max(Double3 v1, Double3 v2)
		{
			return new Double3(Math.Max(v1.X, v2.X), Math.Max(v1.Y, v2.Y), Math.Max(v1.Z, v2.Z));
		}

		public bool IsValid()
		{
			// Unlike AABB.IsValid, this checks that each component is finite: NaN, positive
			// infinity and negative infinity all fail.
			var invalidX = Double.IsNaN(this.X) || Double.IsInfinity(this.X);
			var invalidY = Double.IsNaN(this.Y) || Double.IsInfinity(this.Y);
			var invalidZ = Double.IsNaN(this.Z) || Double.IsInfinity(this.Z);
			return !invalidX && !invalidY && !invalidZ;
		}

		public static Double3 Parse(string s)
		{
			try
			{
				Double3 result = new Double3();
				// Splitting on commas, carriage returns, tabs and spaces with empty entries
				// removed accepts forms like "1, 2, 3" or "1 2 3"; tokens past the third are
				// ignored.
				string[] arr = s.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
				result.X = Double.Parse(arr[0], Globals.nfi);
				result.Y = Double.Parse(arr[1], Globals.nfi);
				result.Z = Double.Parse(arr[2], Globals.nfi);
				return result;
			}
			catch
			{
			}
			// Any failure above, including null input, too few tokens or an unparsable number,
			// ends here, and the original exception is discarded.
			throw new ArgumentException("Can not convert '" + s + "' to type Double3");
		}

		static char[] Separators = new char[] { ',', '\r', '\t', ' ' };

	}
}
