/*
 * The single-precision counterpart of Double2, with the same swizzles, equality, length, rotation,
 * angle and parsing helpers and a conversion each way to Double2. Its only operators are addition,
 * subtraction, negation and scaling by a float; there is no division or component-wise product.
 * Trigonometric results from Math are cast to float, so results can differ slightly from the
 * Double2 ones.
 */
namespace RalsaRo.Geometry2D;

using RalsaRo;
using RalsaRo.Geometry3D;
using RalsaRo.RPC;
using System;

public struct Float2
{
	public float X;
	public float Y;

	public Float2(float x, float y)
	{
		X = x;
		Y = y;
	}

	public static Float2 Zero
	{
		get { return new Float2(0, 0); }
	}
	public Float2(Double2 p)
	{
		X = (float)p.X;
		Y = (float)p.Y;
	}
	public Double2 ToDouble2()
	{
		return new Double2(X, Y);
	}
	public override string ToString()
	{
		return X.ToString(Globals.nfi) + " " + Y.ToString(Globals.nfi);
	}
	public string ToString(string format)
	{
		return X.ToString(format, Globals.nfi) + " " + Y.ToString(format, Globals.nfi);
	}

	[NoAngular]
	public Float2 XY { get { return this; } set { this = value; } }
	[NoAngular]
	public Float2 YX { get { return new Float2(Y, X); } set { Y = value.X; X = value.Y; } }
	[NoAngular]
	public Float2 XX { get { return new Float2(X, X); } }
	[NoAngular]
	public Float2 YY { get { return new Float2(Y, Y); } }
	[NoAngular]
	public Float3 XXY { get { return new Float3(X, X, Y); } }
	[NoAngular]
	public Float3 XYX { get { return new Float3(X, Y, X); } }
	[NoAngular]
	public Float3 YXX { get { return new Float3(Y, X, X); } }
	[NoAngular]
	public Float3 YYX { get { return new Float3(Y, Y, X); } }
	[NoAngular]
	public Float3 YXY { get { return new Float3(Y, X, Y); } }
	[NoAngular]
	public Float3 XYY { get { return new Float3(X, Y, Y); } }
	[NoAngular]
	public Float3 XXX { get { return new Float3(X, X, X); } }
	[NoAngular]
	public Float3 YYY { get { return new Float3(Y, Y, Y); } }

	public static Float2 operator +(Float2 a, Float2 b)
	{
		return new Float2(a.X + b.X, a.Y + b.Y);
	}
	public static Float2 operator -(Float2 a, Float2 b)
	{
		return new Float2(a.X - b.X, a.Y - b.Y);
	}
	public static Float2 operator -(Float2 a)
	{
		return new Float2(-a.X, -a.Y);
	}
	public static Float2 operator *(Float2 a, float s)
	{
		return new Float2(a.X * s, a.Y * s);
	}
	public override bool Equals(object o)
	{
		if (!(o is Float2)) return false;
		return this == (Float2)o;
	}
	public static bool operator ==(Float2 c0, Float2 c1)
	{
		return c0.X == c1.X && c0.Y == c1.Y;
	}
	public static bool operator !=(Float2 c0, Float2 c1)
	{
		return c0.X != c1.X || c0.Y != c1.Y;
	}
	public override int GetHashCode()
	{
		return X.GetHashCode() ^ Y.GetHashCode();
	}
	public bool IsValid()
	{
		bool x = float.IsNaN(X) || float.IsInfinity(X);
		bool y = float.IsNaN(Y) || float.IsInfinity(Y);
		return !x && !y;
	}
	public float LengthSq()
	{
		return X * X + Y * Y;
	}
	/// <summary>
	/// The squares are summed in float before Math.Sqrt, and the result is cast back to float.
	/// </summary>
	public float Length()
	{
		return (float)Math.Sqrt(X * X + Y * Y);
	}
	public float Dist(Float2 v)
	{
		return (v - this).Length();
	}
	public float Dot(Float2 v)
	{
		return X * v.X + Y * v.Y;
	}
	public static float Cross(Float2 a, Float2 b)
	{
		return a.X * b.Y - a.Y * b.X;
	}
	public static float Dot(Float2 v1, Float2 v2)
	{
		return v1.Dot(v2);
	}
	/// <summary>
	/// Turns counterclockwise about the origin like Double2.Rotate; newX keeps the old X because X
	/// is overwritten first.
	/// </summary>
	public void Rotate(float radians)
	{
		var newX = X;
		X = (float)Math.Cos(radians) * newX - (float)Math.Sin(radians) * Y;
		Y = (float)Math.Sin(radians) * newX + (float)Math.Cos(radians) * Y;
	}
	/// <summary>
	/// A zero vector gives NaN components, and the in-place Normalize does the same.
	/// </summary>
	public static Float2 Normalize(Float2 v)
	{
		float l = v.Length();
		return new Float2(v.X / l, v.Y / l);
	}
	public static float LengthSq(Float2 p0, Float2 p1)
	{
		Float2 dif = p1 - p0;
		return dif.X * dif.X + dif.Y * dif.Y;
	}
	public void Normalize()
	{
		float l = Length();
		X /= l;
		Y /= l;
	}
	/// <summary>
	/// Returns the signed turn angle at cur, positive for a left turn; Double2.GetAngle follows the
	/// same steps.
	/// </summary>
	public static float GetAngle(Float2 prev, Float2 cur, Float2 next)
	{
		var e0 = Normalize(cur - prev);
		var e1 = Normalize(next - cur);
		var ang = (float)Math.Acos(e0.Dot(e1));
		return (Cross(e0, e1) < 0) ? -ang : ang;
	}

	/// <summary>
	/// Splits at the first space. A missing space or any float parse failure becomes an
	/// ArgumentException that quotes the input.
	/// </summary>
	public static Float2 Parse(string s)
	{
		try
		{
			int idx = s.IndexOf(' ');
			if (idx != -1)
			{
				float x = float.Parse(s.Substring(0, idx), Globals.nfi);
				float y = float.Parse(s.Substring(idx + 1, s.Length - (idx + 1)), Globals.nfi);
				return new Float2(x, y);
			}
		}
		catch
		{
		}
		throw new ArgumentException("Can not convert '" + s + "' to type Float2");
	}
}
