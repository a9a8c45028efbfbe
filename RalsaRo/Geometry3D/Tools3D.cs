/*
 * Plane helpers where a plane holds the points p with Normal·p = D. They find the point shared by
 * three planes, the point where a ray's line meets a plane, and the part of a polygon on one side
 * of a plane. The clipper calls the ray test for each edge that crosses the plane.
 */
namespace RalsaRo.Geometry3D;

using System;
using System.Collections.Generic;

public class Tools3D
{
	/// <summary>
	/// Sums D1(n2×n3) + D2(n3×n1) + D3(n1×n2) scaled by 1/(n1·(n2×n3)). A determinant within 1e-5
	/// of zero means the normals are nearly coplanar, so it returns false with a zero result.
	/// </summary>
	public static bool ThreePlaneIntersection(PlaneD p1, PlaneD p2, PlaneD p3, out Double3 result)
	{
		const double epsilon = 1.0E-5;
		result = new Double3();
		Double3 cross = Double3.Cross(p2.Normal, p3.Normal);
		double det = Double3.Dot(p1.Normal, cross);
		if (Math.Abs(det) <= epsilon)
		{
			return false;
		}
		det = 1.0 / det;
		result.X = p1.D * cross.X * det;
		result.Y = p1.D * cross.Y * det;
		result.Z = p1.D * cross.Z * det;
		Double3.Cross(p3.Normal, p1.Normal, ref cross);
		result.X += p2.D * cross.X * det;
		result.Y += p2.D * cross.Y * det;
		result.Z += p2.D * cross.Z * det;
		Double3.Cross(p1.Normal, p2.Normal, ref cross);
		result.X += p3.D * cross.X * det;
		result.Y += p3.D * cross.Y * det;
		result.Z += p3.D * cross.Z * det;
		return true;
	}

	public static bool RayPlaneIntersection(Double3 rayDir, Double3 rayOrg, PlaneD plane, out Double3 result)
	{
		const double epsilon = 1.0 / 100000;
		double denom = Double3.Dot(rayDir, plane.Normal);
		if (Math.Abs(denom) <= epsilon)
		{
			result = new Double3();
			return false;
		}
		// t can be negative, so a plane behind rayOrg still yields a point.
		double t = (plane.D - rayOrg.Dot(plane.Normal)) / denom;
		result = rayOrg + rayDir * t;
		return true;
	}

	/// <summary>
	/// Keeps the side where Normal·p &lt; D, edge by edge. Inside to inside adds end; inside to
	/// outside adds the crossing; outside to inside adds the crossing and then end; outside to
	/// outside adds nothing. The modulo adds the closing last-to-first edge, and an empty polygon
	/// returns an empty list.
	/// </summary>
	public static List<Double3> ClipPolygonToPlane(List<Double3> polygon, PlaneD plane)
	{
		List<Double3> clipped = new List<Double3>();
		for (int i = 0; i < polygon.Count; i++)
		{
			Double3 start = polygon[i];
			Double3 end = polygon[(i + 1) % polygon.Count];
			Double3 rayDir = end - start;
			rayDir.Normalize();
			double startDist = plane.Normal.Dot(start);
			double endDist = plane.Normal.Dot(end);
			if (startDist < plane.D)
			{
				if (endDist < plane.D)
				{
					clipped.Add(end);
				}
				else if (RayPlaneIntersection(rayDir, start, plane, out var result))
				{
					clipped.Add(result);
				}
			}
			else if (endDist < plane.D)
			{
				if (RayPlaneIntersection(rayDir, start, plane, out var result))
				{
					clipped.Add(result);
				}
				clipped.Add(end);
			}
		}
		return clipped;
	}
}
