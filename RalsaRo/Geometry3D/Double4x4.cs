/*
 * A 4x4 double matrix with creators, a product, point and direction transforms, an inverse and an
 * invariant-culture text form. Products compose transforms left to right. ToArray and FromArray
 * give the loops and the inverse a flat, row-by-row view of the sixteen fields. ToString writes
 * the sixteen values separated by spaces, a form that Parse reads back.
 */
using RalsaRo;
using System;

namespace RalsaRo.Geometry3D
{
	// Row-major, acting on row vectors (v * M); the translation sits in M41, M42, M43
	public struct Double4x4
	{
		public double M11, M12, M13, M14;
		public double M21, M22, M23, M24;
		public double M31, M32, M33, M34;
		public double M41, M42, M43, M44;

		public Double4x4(double m11, double m12, double m13, double m14,
			double m21, double m22, double m23, double m24,
			double m31, double m32, double m33, double m34,
			double m41, double m42, double m43, double m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		/// <summary>
		/// The default struct, with every element zero.
		/// </summary>
		public static Double4x4 Zero
		{
			get { return new Double4x4(); }
		}

		public static Double4x4 Identity
		{
			get { return new Double4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); }
		}

		/// <summary>
		/// The scale factors lie on the diagonal, and M44 stays 1.
		/// </summary>
		public static Double4x4 CreateScaling(Double3 s)
		{
			return new Double4x4(s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1);
		}

		/// <summary>
		/// The translation goes in the last row, as row vectors require.
		/// </summary>
		public static Double4x4 CreateTranslation(Double3 t)
		{
			return new Double4x4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, t.X, t.Y, t.Z, 1);
		}

		/// <summary>
		/// v * (a * b) equals (v * a) * b, so a is applied first: CreateScaling(s) *
		/// CreateTranslation(t) scales and then moves.
		/// </summary>
		public static Double4x4 operator *(Double4x4 a, Double4x4 b)
		{
			var m = new double[16];
			var x = a.ToArray();
			var y = b.ToArray();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						m[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
			return FromArray(m);
		}

		public Double3 TransformCoordinate(Double3 v)
		{
			// The fourth column gives the homogeneous w for a perspective divide; affine matrices,
			// with 0, 0, 0, 1 there, give w = 1.
			double w = 1.0 / (v.X * M14 + v.Y * M24 + v.Z * M34 + M44);
			return new Double3(
				(v.X * M11 + v.Y * M21 + v.Z * M31 + M41) * w,
				(v.X * M12 + v.Y * M22 + v.Z * M32 + M42) * w,
				(v.X * M13 + v.Y * M23 + v.Z * M33 + M43) * w);
		}

		/// <summary>
		/// Only the upper 3x3 is used, so translation and w leave a direction unchanged.
		/// </summary>
		public Double3 TransformNormal(Double3 v)
		{
			return new Double3(
				v.X * M11 + v.Y * M21 + v.Z * M31,
				v.X * M12 + v.Y * M22 + v.Z * M32,
				v.X * M13 + v.Y * M23 + v.Z * M33);
		}

		public static Double4x4 Invert(Double4x4 m)
		{
			var a = m.ToArray();
			var inv = new double[16];
			// inv receives the adjugate: entry (i, j) is the cofactor of element (j, i).
			inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
			inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
			inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
			inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
			inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
			inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
			inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
			inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
			inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
			inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
			inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
			inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
			inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
			inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
			inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
			inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];

			// Laplace expansion along the first row: a[0..3] times their cofactors, which sit in
			// column 0 of the adjugate.
			double det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
			// Only an exact zero is rejected; a nearly singular matrix yields very large entries.
			if (det == 0)
				throw new ArgumentException("Matrix is singular and can not be inverted");
			for (int i = 0; i < 16; i++)
				inv[i] /= det;
			return FromArray(inv);
		}

		double[] ToArray()
		{
			// Row by row, so index = row*4 + column, and M23 is index 6.
			return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		static Double4x4 FromArray(double[] a)
		{
			return new Double4x4(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);
		}

		public override string ToString()
		{
			return string.Join(" ", Array.ConvertAll(ToArray(), x => x.ToString(Globals.nfi)));
		}

		public static Double4x4 Parse(string s)
		{
			try
			{
				// Commas, carriage returns, tabs and spaces all act as separators, and empty
				// entries are dropped, so "1, 0" gives two values.
				string[] arr = s.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
				// Anything other than exactly sixteen numbers, a number that fails to parse, or a
				// null string ends in the ArgumentException below.
				if (arr.Length == 16)
					return FromArray(Array.ConvertAll(arr, x => Double.Parse(x, Globals.nfi)));
			}
			catch
			{
			}
			throw new ArgumentException("Can not convert '" + s + "' to type Double4x4");
		}

		static char[] Separators = new char[] { ',', '\r', '\t', ' ' };
	}
}
