/*
 * Static 2D helpers: intersection of two lines, point-in-polygon by ray crossing, and signed
 * polygon area by the shoelace sum.
 */
namespace RalsaRo.Geometry2D;

using System;
using System.Collections.Generic;

public class Tools2D
{
	public static Double2 LineLineIntersect(Double2 p0, Double2 p1, Double2 pa, Double2 pb)
	{
		Double2 d0 = p1 - p0;
		Double2 d1 = pb - pa;
		double den = Double2.Cross(d0, d1);
		// Nearly parallel lines have no stable intersection, so p1 is returned.
		if (Math.Abs(den) < 1e-12)
		{
			return p1;
		}
		return p0 + d0 * (Double2.Cross(pa - p0, d1) / den);
	}

	public static bool PointPolygonIntersection(Double2 p, List<Double2> polygon)
	{
		bool inside = false;
		for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
		{
			Double2 a = polygon[i];
			Double2 b = polygon[j];
			// Counts the edges crossed by a ray toward +X; each crossing flips inside, which is
			// the even-odd rule.
			if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
			{
				inside = !inside;
			}
		}
		return inside;
	}

	public static double Area2D(List<Double2> polygon)
	{
		double sum = 0;
		for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
		{
			sum += Double2.Cross(polygon[j], polygon[i]);
		}
		return sum * 0.5;
	}
}
