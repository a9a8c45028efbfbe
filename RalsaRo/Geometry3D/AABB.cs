/*
 * Holds an axis-aligned 3D box as two public Double3 corners, Min and Max. A new box starts
 * inverted and grows through Update to enclose each point it is given. Text conversion uses six
 * numbers, and the remaining methods test overlap, containment and intersection between boxes and
 * points.
 */
using System;
using System.Collections.Generic;
using RalsaRo;

namespace RalsaRo.Geometry3D
{
	public class AABB : ICloneable
	{
		public Double3 Center { get { return (Min + Max) * 0.5; } }
		public Double3 Size { get { return new Double3(Max.X - Min.X, Max.Y - Min.Y, Max.Z - Min.Z); } }

		/// <summary>
		/// Min starts at the largest float and Max at its negative, so a default box fails IsValid
		/// until the first Update sets both corners to that point: after Update((1,2,3)), Min and
		/// Max are both (1,2,3).
		/// </summary>
		public Double3 Min = new Double3(float.MaxValue, float.MaxValue, float.MaxValue);
		public Double3 Max = new Double3(-float.MaxValue, -float.MaxValue, -float.MaxValue);

		public AABB()
		{
		}

		/// <summary>
		/// Reads six numbers in the order min X, Y, Z, then max X, Y, Z, split on spaces and
		/// commas; ToString writes the same order.
		/// </summary>
		public AABB(string txt)
		{
			var split = txt.Split(new char[] {' ', ','});
			this.Min.X = double.Parse(split[0], Globals.nfi);
			this.Min.Y = double.Parse(split[1], Globals.nfi);
			this.Min.Z = double.Parse(split[2], Globals.nfi);
			this.Max.X = double.Parse(split[3], Globals.nfi);
			this.Max.Y = double.Parse(split[4], Globals.nfi);
			this.Max.Z = double.Parse(split[5], Globals.nfi);
		}

		public AABB(Double3 min, Double3 max)
		{
			this.Min = new Double3(min.X, min.Y, min.Z);
			this.Max = new Double3(max.X, max.Y, max.Z);
		}

		public bool IsValid()
		{
			return this.Min.X <= this.Max.X && this.Min.Y <= this.Max.Y && this.Min.Z <= this.Max.Z;
		}

		public override string ToString()
		{
			// Keeps at most one decimal place, so 1.24 is written as 1.2 and the text can lose
			// precision.
			const string format = "0.#";
			return this.Min.X.ToString(format, Globals.nfi) + "," + this.Min.Y.ToString(format, Globals.nfi) + "," + this.Min.Z.ToString(format, Globals.nfi)
			       + "," +
			       this.Max.X.ToString(format, Globals.nfi) + "," + this.Max.Y.ToString(format, Globals.nfi) + "," + this.Max.Z.ToString(format, Globals.nfi);
		}

		public void Update(Double3 v)
		{
			Min.X = Math.Min(Min.X, v.X);
			Max.X = Math.Max(Max.X, v.X);
			Min.Y = Math.Min(Min.Y, v.Y);
			Max.Y = Math.Max(Max.Y, v.Y);
			Min.Z = Math.Min(Min.Z, v.Z);
			Max.Z = Math.Max(Max.Z, v.Z);
		}

		public void Update(Float3 v)
		{
			Min.X = Math.Min(Min.X, v.X);
			Max.X = Math.Max(Max.X, v.X);
			Min.Y = Math.Min(Min.Y, v.Y);
			Max.Y = Math.Max(Max.Y, v.Y);
			Min.Z = Math.Min(Min.Z, v.Z);
			Max.Z = Math.Max(Max.Z, v.Z);
		}

		/// <summary>
		/// An empty sequence leaves the box unchanged, so a default box stays invalid.
		/// </summary>
		public void Update(IEnumerable<Double3> points)
		{
			foreach (var p in points)
				Update(p);
		}

		/// <summary>
		/// Comparisons are strict, so boxes that only touch on a face, such as X ranges [0,1] and
		/// [1,2], do not count as intersecting.
		/// </summary>
		public bool Intersects(AABB a)
		{
			return this.Min.X < a.Max.X &&
			       this.Max.X > a.Min.X &&
			       this.Min.Y < a.Max.Y &&
			       this.Max.Y > a.Min.Y &&
			       this.Min.Z < a.Max.Z &&
			       this.Max.Z > a.Min.Z;
		}

		/// <summary>
		/// Takes the larger Min and the smaller Max on each axis; disjoint boxes give an inverted
		/// result, e.g. X ranges [0,2] and [3,5] give Min 3, Max 2, which IsValid reports as false.
		/// </summary>
		public static AABB Intersection(AABB a, AABB b)
		{
			return new AABB(
			  new Double3(
					Math.Max(a.Min.X, b.Min.X),
					Math.Max(a.Min.Y, b.Min.Y),
					Math.Max(a.Min.Z, b.Min.Z)),
				new Double3(
					Math.Min(a.Max.X, b.Max.X),
					Math.Min(a.Max.Y, b.Max.Y),
					Math.Min(a.Max.Z, b.Max.Z)));
		}

		/// <summary>
		/// In each corner index, bits pick Max over Min: bit 2 for X, bit 1 for Y and bit 0 for Z,
		/// so index 5 is (Max.X, Min.Y, Max.Z).
		/// </summary>
		public Double3[] GetCorners()
		{
			return new Double3[]
			{
				new Double3(Min.X, Min.Y, Min.Z),
				new Double3(Min.X, Min.Y, Max.Z),
				new Double3(Min.X, Max.Y, Min.Z),
				new Double3(Min.X, Max.Y, Max.Z),
				new Double3(Max.X, Min.Y, Min.Z),
				new Double3(Max.X, Min.Y, Max.Z),
				new Double3(Max.X, Max.Y, Min.Z),
				new Double3(Max.X, Max.Y, Max.Z),
			};
		}

		public bool Includes(AABB a)
		{
			return this.Min.X <= a.Min.X && this.Max.X >= a.Max.X &&
			       this.Min.Y <= a.Min.Y && this.Max.Y >= a.Max.Y &&
			       this.Min.Z <= a.Min.Z && this.Max.Z >= a.Max.Z;
		}

		public bool Contains(Double3 p)
		{
			return p.X >= this.Min.X && p.X <= this.Max.X &&
			       p.Y >= this.Min.Y && p.Y <= this.Max.Y &&
			       p.Z >= this.Min.Z && p.Z <= this.Max.Z;
		}

		/// <summary>
		/// Double3 is a struct, so these assignments copy the corners, and later changes to either
		/// box do not reach the other.
		/// </summary>
		public AABB Clone()
		{
			var aabb = new AABB();
			aabb.Max = Max;
			aabb.Min = Min;
			return aabb;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
