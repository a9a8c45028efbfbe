namespace RalsaRo.Geometry3D;

using System;
using System.Collections.Generic;

public class Tools3D
{
	public static bool ThreePlaneIntersection(PlaneD p1, PlaneD p2, PlaneD p3, out Double3 result)
	{
		const double epsilon = 1.0E-5;
		result = new Double3();
		Double3 result2 = Double3.Cross(p2.Normal, p3.Normal);
		double num = Double3.Dot(p1.Normal, result2);
		if (Math.Abs(num) <= epsilon)
		{
			return false;
		}
		num = 1.0 / num;
		result.X = p1.D * result2.X * num;
		result.Y = p1.D * result2.Y * num;
		result.Z = p1.D * result2.Z * num;
		Double3.Cross(p3.Normal, p1.Normal, ref result2);
		result.X += p2.D * result2.X * num;
		result.Y += p2.D * result2.Y * num;
		result.Z += p2.D * result2.Z * num;
		Double3.Cross(p1.Normal, p2.Normal, ref result2);
		result.X += p3.D * result2.X * num;
		result.Y += p3.D * result2.Y * num;
		result.Z += p3.D * result2.Z * num;
		return true;
	}

	public static bool RayPlaneIntersection(Double3 rayDir, Double3 rayOrg, PlaneD plane, out Double3 result)
	{
		const double epsilon = 1.0 / 100000;
		double num = Double3.Dot(rayDir, plane.Normal);
		if (Math.Abs(num) <= epsilon)
		{
			result = new Double3();
			return false;
		}
		double num2 = (plane.D - rayOrg.Dot(plane.Normal)) / num;
		result = rayOrg + rayDir * num2;
		return true;
	}

	public static List<Double3> ClipPolygonToPlane(List<Double3> polygon, PlaneD plane)
	{
		List<Double3> list = new List<Double3>();
		for (int i = 0; i < polygon.Count; i++)
		{
			Double3 double2 = polygon[i];
			Double3 double3 = polygon[(i + 1) % polygon.Count];
			Double3 rayDir = double3 - double2;
			rayDir.Normalize();
			double num = plane.Normal.Dot(double2);
			double num2 = plane.Normal.Dot(double3);
			if (num < plane.D)
			{
				if (num2 < plane.D)
				{
					list.Add(double3);
				}
				else if (RayPlaneIntersection(rayDir, double2, plane, out var result))
				{
					list.Add(result);
				}
			}
			else if (num2 < plane.D)
			{
				if (RayPlaneIntersection(rayDir, double2, plane, out var result))
				{
					list.Add(result);
				}
				list.Add(double3);
			}
		}
		return list;
	}
}
