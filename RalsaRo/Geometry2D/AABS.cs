/*
 * Keeps a 2D axis-aligned box as two corners that grow to cover the points or boxes added to it,
 * with overlap and containment tests and text output. A new box starts inverted, with Min at the
 * largest float and Max at the most negative one, so the first Update sets the box to exactly that
 * point. Until then, Center and Size mean nothing. Double2 is a struct, so each constructor and
 * Clone hold their own copies of the corners.
 */
namespace RalsaRo.Geometry2D;

using System;
using System.Collections.Generic;

public class AABS : ICloneable {
	public Double2 Min = new Double2(float.MaxValue, float.MaxValue);
	public Double2 Max = new Double2(float.MinValue, float.MinValue);
	public Double2 Center { get { return (Min + Max) * 0.5; } }
	public Double2 Size { get { return new Double2(Max.X - Min.X, Max.Y - Min.Y); } }

	public AABS() {
	}
	/// <summary>
	/// Expects four numbers in the order MinX, MinY, MaxX, MaxY, each separated by one space or one
	/// comma, as ToString writes them.
	/// </summary>
	public AABS(string txt) {
		var parts = txt.Split(' ', ',');
		Min.X = double.Parse(parts[0], Globals.nfi);
		Min.Y = double.Parse(parts[1], Globals.nfi);
		Max.X = double.Parse(parts[2], Globals.nfi);
		Max.Y = double.Parse(parts[3], Globals.nfi);
	}
	public AABS(Double2 min, Double2 max) {
		Min = new Double2(min.X, min.Y);
		Max = new Double2(max.X, max.Y);
	}

	/// <summary>
	/// Keeps at most one decimal place, so 1.26 is written as 1.3 and a box parsed back from this
	/// text can differ from the original.
	/// </summary>
	public override string ToString() {
		return Min.X.ToString("0.#", Globals.nfi) + "," + Min.Y.ToString("0.#", Globals.nfi) + "," + Max.X.ToString("0.#", Globals.nfi) + "," +Max.Y.ToString("0.#", Globals.nfi);
	}
	public string ToLatLongString() {
		return Min.X.ToString("0.######", Globals.nfi) + "," + Min.Y.ToString("0.######", Globals.nfi) + "," + Max.X.ToString("0.######", Globals.nfi) + "," + Max.Y.ToString("0.######", Globals.nfi);
	}

	public void Update(AABS aabs) {
		Min.X = Math.Min(Min.X, aabs.Min.X);
		Min.Y = Math.Min(Min.Y, aabs.Min.Y);
		Max.X = Math.Max(Max.X, aabs.Max.X);
		Max.Y = Math.Max(Max.Y, aabs.Max.Y);
	}
	public void Update(Double2 v) {
		Min.X = Math.Min(Min.X, v.X);
		Max.X = Math.Max(Max.X, v.X);
		Min.Y = Math.Min(Min.Y, v.Y);
		Max.Y = Math.Max(Max.Y, v.Y);
	}
	public void Update(double x, double y) {
		Min.X = Math.Min(Min.X, x);
		Max.X = Math.Max(Max.X, x);
		Min.Y = Math.Min(Min.Y, y);
		Max.Y = Math.Max(Max.Y, y);
	}
	public void Update(IEnumerable<Double2> points) {
		foreach (var p in points) {
			Update(p);
		}
	}
	/// <summary>
	/// The comparisons are strict, so boxes that only share an edge, such as X ranges [0,1] and
	/// [1,2], do not intersect.
	/// </summary>
	public bool Intersects(AABS a) {
		return	(Min.X < a.Max.X) && (Max.X > a.Min.X) &&
				(Min.Y < a.Max.Y) && (Max.Y > a.Min.Y);
	}
	/// <summary>
	/// When the boxes do not overlap, the result has Min above Max on some axis, so check
	/// Intersects first.
	/// </summary>
	public static AABS Intersection(AABS a, AABS b) {
		return 	new AABS(new Double2(Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y)), new Double2(Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y)));
	}
	public bool Includes(AABS a) {
		return	(Min.X <= a.Min.X) && (Max.X >= a.Max.X) &&
				(Min.Y <= a.Min.Y) && (Max.Y >= a.Max.Y);
	}

	/// <summary>
	/// Inclusive, so a point on the border counts as inside.
	/// </summary>
	public bool Contains(Double2 p) {
		return (p.X >= Min.X) && (p.X <= Max.X) && (p.Y >= Min.Y) && (p.Y <= Max.Y);
	}

	public AABS Clone() {
		var aabs = new AABS();
		aabs.Max = Max;
		aabs.Min = Min;
		return aabs;
	}
	#region ICloneable Members

	object ICloneable.Clone() {
		return Clone();
	}

	#endregion
}
