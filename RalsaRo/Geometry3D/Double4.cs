/*
 * Represents a four-component vector of doubles as a mutable struct with public X, Y, Z and W
 * fields. It shares much of Double3's surface: swizzles, component-wise arithmetic, exact
 * equality, interpolation and text conversion. W takes part in arithmetic, equality, hashing,
 * interpolation, parsing and printing, but the swizzles draw only on X, Y and Z.
 */
using RalsaRo.RPC;
using RalsaRo;
using System;

namespace RalsaRo.Geometry3D
{
	public struct Double4
	{
		public double X, Y, Z, W;

		public Double4(double x, double y, double z, double w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		/// <summary>
		/// Copies the three components of xyz and appends w, so ((1,2,3), 1) gives (1,2,3,1).
		/// </summary>
		public Double4(Double3 xyz, double w)
		{
			this.X = xyz.X;
			this.Y = xyz.Y;
			this.Z = xyz.Z;
			this.W = w;
		}

		public static Double4 Zero
		{
			get { return new Double4(0.0, 0.0, 0.0, 0.0); }
		}

		public override string ToString()
		{
			return this.X.ToString(Globals.nfi) + " " + this.Y.ToString(Globals.nfi) + " " + this.Z.ToString(Globals.nfi) + " " + this.W.ToString(Globals.nfi);
		}

		public string ToString(string format)
		{
			return this.X.ToString(format, Globals.nfi) + " " + this.Y.ToString(format, Globals.nfi) + " " + this.Z.ToString(format, Globals.nfi) + " " + this.W.ToString(format, Globals.nfi);
		}

		/// <summary>
		/// Narrows each component to float; values beyond the float range become infinities.
		/// </summary>
		public Float4 ToFloat4()
		{
			return new Float4((float)this.X, (float)this.Y, (float)this.Z, (float)this.W);
		}

		/// <summary>
		/// Setters write value.X to the first named component and value.Y to the second and leave W
		/// unchanged: on a variable v, v.YX = (5, 6) sets Y to 5 and X to 6.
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
		/// The three-component swizzles drop W: XYZ of (1,2,3,4) is (1,2,3).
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

		public static Double4 operator +(Double4 a, Double4 b)
		{
			return new Double4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static Double4 operator -(Double4 a, Double4 b)
		{
			return new Double4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		public static Double4 operator -(Double4 a)
		{
			return new Double4(-a.X, -a.Y, -a.Z, -a.W);
		}

		public static Double4 operator *(Double4 a, double s)
		{
			return new Double4(a.X * s, a.Y * s, a.Z * s, a.W * s);
		}

		public static Double4 operator *(double s, Double4 a)
		{
			return new Double4(a.X * s, a.Y * s, a.Z * s, a.W * s);
		}

		/// <summary>
		/// Equality is exact on all four components, so a NaN anywhere makes a value unequal to
		/// itself.
		/// </summary>
		public override bool Equals(object o)
		{
			if (!(o is Double4))
				return false;
			return this == (Double4)o;
		}

		public static bool operator ==(Double4 c0, Double4 c1)
		{
			return (c0.X == c1.X) && (c0.Y == c1.Y) && (c0.Z == c1.Z) && (c0.W == c1.W);
		}

		public static bool operator !=(Double4 c0, Double4 c1)
		{
			return !(c0.X == c1.X && c0.Y == c1.Y && c0.Z == c1.Z && c0.W == c1.W);
		}

		// ----------------- METHODS -------------------

		public override int GetHashCode()
		{
			// Component order does not affect this XOR, so (1,2,3,4) and (4,3,2,1) hash the same.
			return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode() ^ this.W.GetHashCode();
		}

		/// <summary>
		/// Performs a linear interpolation.
		/// </summary>
		public static Double4 Lerp(Double4 v1, Double4 v2, double t)
		{
			// W is interpolated like the other components, and t is not clamped: Lerp((0,0,0,0),
			// (2,2,2,4), 0.5) gives (1,1,1,2).
			return v1 * (1 - t) + v2 * t;
		}

		public static Double4 Parse(string s)
		{
			try
			{
				Double4 result = new Double4();
				// Needs at least four tokens after splitting on commas, carriage returns, tabs and
				// spaces with empties removed; later tokens are ignored, so "1 2 3 4 5" parses as
				// (1,2,3,4).
				string[] arr = s.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
				result.X = Double.Parse(arr[0], Globals.nfi);
				result.Y = Double.Parse(arr[1], Globals.nfi);
				result.Z = Double.Parse(arr[2], Globals.nfi);
				result.W = Double.Parse(arr[3], Globals.nfi);
				return result;
			}
			catch
			{
			}
			// Reached after any failure in the try block, such as a string holding only three
			// numbers; the original exception is not kept.
			throw new ArgumentException("Can not convert '" + s + "' to type Double4");
		}

		static char[] Separators = new char[] { ',', '\r', '\t', ' ' };

	}
}
