/*
 * A two-component double vector with arithmetic operators, swizzle properties that reorder or
 * repeat components into a Double2 or Double3, and helpers for length, angles, rotation and
 * parsing. It is a value type, so the in-place Rotate and Normalize change only the variable they
 * are called on, while the static Normalize returns a new value. Equality compares components
 * exactly, with no tolerance.
 */
namespace RalsaRo.Geometry2D;

using RalsaRo;
using RalsaRo.Geometry3D;
using RalsaRo.RPC;
using System;

public struct Double2 : IComparable<Double2> {
	public double X;
	public double Y;
	/// <summary>
	/// Orders by X first and then by Y, so (1,5) comes before (2,0) and (1,2) comes before (1,3).
	/// </summary>
	public int CompareTo(Double2 other) {
		if (X > other.X) return 1;
		if (X == other.X && Y > other.Y) return 1;
		if (X == other.X && Y == other.Y) return 0;
		return -1;
	}
	public Double2(double x, double y) {
		X = x;
		Y = y;
	}
	public static Double2 Zero {
		get { return new Double2(0, 0); }
	}

	public override string ToString() {
		return X.ToString(Globals.nfi) + " " + Y.ToString(Globals.nfi);
	}
	public string ToString(string format) {
		return X.ToString(format, Globals.nfi) + " " + Y.ToString(format, Globals.nfi);
	}

	[NoAngular]
	public Double2 XY { get { return this; } set { this = value; } }
	[NoAngular]
	public Double2 YX { get { return new Double2(Y, X); } set { Y = value.X; X = value.Y; } }
	[NoAngular]
	public Double2 XX { get { return new Double2(X, X); } }
	[NoAngular]
	public Double2 YY { get { return new Double2(Y, Y); } }
	[NoAngular]
	public Double3 XXY { get { return new Double3(X, X, Y); } }
	[NoAngular]
	public Double3 XYX { get { return new Double3(X, Y, X); } }
	[NoAngular]
	public Double3 YXX { get { return new Double3(Y, X, X); } }
	[NoAngular]
	public Double3 YYX { get { return new Double3(Y, Y, X); } }
	[NoAngular]
	public Double3 YXY { get { return new Double3(Y, X, Y); } }
	[NoAngular]
	public Double3 XYY { get { return new Double3(X, Y, Y); } }
	[NoAngular]
	public Double3 XXX { get { return new Double3(X, X, X); } }
	[NoAngular]
	public Double3 YYY { get { return new Double3(Y, Y, Y); } }

	public static Double2 operator +(Double2 a, Double2 b) {
		return new Double2(a.X + b.X, a.Y + b.Y);
	}
	public static Double2 operator -(Double2 a, Double2 b) {
		return new Double2(a.X - b.X, a.Y - b.Y);
	}
	public static Double2 operator -(Double2 a) {
		return new Double2(-a.X, -a.Y);
	}
	public static Double2 operator *(Double2 a, double s) {
		return new Double2(a.X * s, a.Y * s);
	}
	/// <summary>
	/// Multiplies component by component and is not a dot product; Dot and Cross are separate
	/// methods.
	/// </summary>
	public static Double2 operator *(Double2 a, Double2 b) {
		return new Double2(a.X * b.X, a.Y * b.Y);
	}
	public static Double2 operator /(Double2 a, double s) {
		return new Double2(a.X / s, a.Y / s);
	}
	public static Double2 operator /(Double2 a, Double2 b) {
		return new Double2(a.X / b.X, a.Y / b.Y);
	}
	public override bool Equals(object o) {
		if (!(o is Double2)) return false;
		return this == (Double2)o;
	}
	public static bool operator ==(Double2 c0, Double2 c1) {
		return c0.X == c1.X && c0.Y == c1.Y;
	}
	public static bool operator !=(Double2 c0, Double2 c1) {
		return c0.X != c1.X || c0.Y != c1.Y;
	}
	public override int GetHashCode() {
		return X.GetHashCode() ^ Y.GetHashCode();
	}
	public bool IsValid() {
		bool x = double.IsNaN(X) || double.IsInfinity(X);
		bool y = double.IsNaN(Y) || double.IsInfinity(Y);
		return !x && !y;
	}
	public double LengthSq() {
		return X * X + Y * Y;
	}
	public double Length() {
		return Math.Sqrt(X * X + Y * Y);
	}
	public double Dist(Double2 v) {
		return (v - this).Length();
	}
	public double DistSq(Double2 v) {
		return (v - this).LengthSq();
	}
	/// <summary>
	/// Atan2 returns (-π, π]; adding 2π and taking the remainder moves it into [0, 2π), so (0,-1)
	/// gives -π/2 and then 3π/2.
	/// </summary>
	public double Angle() {
		// angle [0; 2*Pi) can not be negative 
		// https://en.wikipedia.org/wiki/Atan2
		double ang = (Math.Atan2(Y, X) + Math.PI * 2) % (Math.PI * 2);
		return ang;
	}
	public double Dot(Double2 v) {
		return X * v.X + Y * v.Y;
	}
	public static double Cross(Double2 a, Double2 b) {
		return a.X * b.Y - a.Y * b.X;
	}
	public static double Dot(Double2 v1, Double2 v2) {
		return v1.Dot(v2);
	}
	/// <summary>
	/// Turns counterclockwise about the origin when Y points up. The old X is saved first because X
	/// is overwritten before Y is computed. For example, (1,0) turned by π/2 becomes about (0,1).
	/// </summary>
	public void Rotate(double radians) {
		var newX = X;
		X = Math.Cos(radians) * newX - Math.Sin(radians) * Y;
		Y = Math.Sin(radians) * newX + Math.Cos(radians) * Y;
	}

	/// <summary>
	/// The same turn about center: the point is shifted so center is the origin, rotated, and
	/// shifted back.
	/// </summary>
	public void Rotate(double radians, Double2 center) {
		var newX = X;
		X = Math.Cos(radians) * (newX - center.X) - Math.Sin(radians) * (Y - center.Y) + center.X;
		Y = Math.Sin(radians) * (newX - center.X) + Math.Cos(radians) * (Y - center.Y) + center.Y;
	}

	/// <summary>
	/// A zero vector gives 0/0, so both components become NaN; the in-place Normalize behaves the
	/// same way.
	/// </summary>
	public static Double2 Normalize(Double2 v) {
		double l = v.Length();
		return new Double2(v.X / l, v.Y / l);
	}
	public static double LengthSq(Double2 p0, Double2 p1) {
		Double2 dif = p1 - p0;
		return dif.X * dif.X + dif.Y * dif.Y;
	}
	public void Normalize() {
		double l = Length();
		X /= l;
		Y /= l;
	}
	/// <summary>
	/// Returns the signed turn at cur between the edge prev→cur and the edge cur→next: positive for
	/// a left turn, negative for a right one. For (0,0),(1,0),(1,1), the unit edges are (1,0) and
	/// (0,1), the dot product 0 gives π/2, and the cross product 1 keeps it positive.
	/// </summary>
	public static double GetAngle(Double2 prev, Double2 cur, Double2 next) {
		var e0 = Normalize(cur - prev);
		var e1 = Normalize(next - cur);
		var ang = Math.Acos(e0.Dot(e1));
		return (Cross(e0, e1) < 0) ? -ang : ang;
	}

	/// <summary>
	/// Splits at the first space only, so "1 2" parses but "1 2 3" fails on its second part. A
	/// missing space or any parse failure ends in an ArgumentException that quotes the input.
	/// </summary>
	public static Double2 Parse(string s) {
		try {
			int idx = s.IndexOf(' ');
			if (idx != -1) {
				double x = double.Parse(s.Substring(0, idx), Globals.nfi);
				double y = double.Parse(s.Substring(idx + 1, s.Length - (idx + 1)), Globals.nfi);
				return new Double2(x, y);
			}
		} catch {
		}
		throw new ArgumentException("Can not convert '" + s + "' to type Double2");
	}
}
