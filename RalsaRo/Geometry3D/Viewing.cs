/*
 * Builds row-vector Double4x4 view and projection matrices, where translation sits in the fourth
 * row, and converts between a zoom factor and a field of view.
 */
namespace RalsaRo.Geometry3D;

using System;

public class Viewing {
	public static Double4x4 LookAt(Double3 source, Double3 target) {
		Double3 toTarget = (source - target).Normalize();
		// World Y is the up vector unless the view direction has |Y| ≥ 0.95, about 18° from
		// vertical. There the cross product with Y would be near zero, so world X is used instead.
		return LookAt(source, target, (toTarget.Y > -0.95 && toTarget.Y < 0.95) ? new Double3(0, 1, 0) : new Double3(1, 0, 0));
	}
	
	public static Double4x4 LookAt(Double3 source, Double3 target, Double3 up) {
		Double4x4 mat = Double4x4.Zero;

		// This vector points from target back to source, so the target lands on negative Z in view
		// space; the fourth row then moves source to the origin.
		Double3 toTarget = (source - target).Normalize();
		Double3 right = Double3.Cross(up, toTarget).Normalize();
		Double3 normal = Double3.Cross(toTarget, right);

		mat.M11 = right.X;
		mat.M12 = normal.X;
		mat.M13 = toTarget.X;
		mat.M14 = 0;
		mat.M21 = right.Y;
		mat.M22 = normal.Y;
		mat.M23 = toTarget.Y;
		mat.M24 = 0;
		mat.M31 = right.Z;
		mat.M32 = normal.Z;
		mat.M33 = toTarget.Z;
		mat.M34 = 0;
		mat.M41 = -right.Dot(source);
		mat.M42 = -normal.Dot(source);
		mat.M43 = -toTarget.Dot(source);
		mat.M44 = 1;
		return mat;
	}

	/// <summary>
	/// The inverse of FovToZoom: zoom 1 gives π/2, and π/2 gives zoom 1.
	/// </summary>
	public static double ZoomToFov(double zoom) {
		return (2 * Math.Atan((1.0 / zoom)));
	}
	public static double FovToZoom(double fov) {
		return (1.0 / Math.Tan(fov * 0.5));
	}

	/// <summary>
	/// The frustum is symmetric, so cc and dd are 0. M34 = −1 makes w = −z, and depth runs from 0
	/// at z = −nearz to 1 at z = −farz. With zoom 1 and aspect 2, M11 is 0.5 and M22 is 1.
	/// </summary>
	public static Double4x4 ProjectionFOV(double aspect, double zoom, double nearz, double farz) {
		Double4x4 mat = Double4x4.Zero;

		double n = nearz * (1.0 / zoom);
		double bottom = -n;
		double left = bottom * aspect;
		double right = n * aspect;
		double width = right - left;
		double height = n - bottom;
		double aa = 2 * nearz / width;
		double bb = 2 * nearz / height;
		double cc = (right + left) / (right - left);
		double dd = (n + bottom) / height;
		double ee = -farz / (farz - nearz);
		double ff = -farz * nearz / (farz - nearz);

		mat.M11 = aa;
		mat.M12 = 0;
		mat.M13 = cc;
		mat.M14 = 0;
		mat.M21 = 0;
		mat.M22 = bb;
		mat.M23 = dd;
		mat.M24 = 0;
		mat.M31 = 0;
		mat.M32 = 0;
		mat.M33 = ee;
		mat.M34 = -1;
		mat.M41 = 0;
		mat.M42 = 0;
		mat.M43 = ff;
		mat.M44 = 0;
		return mat;
	}
}
