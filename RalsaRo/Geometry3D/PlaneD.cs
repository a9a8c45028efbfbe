/*
 * Plane of points with Normal·p = D; the signed distance scales with the length of Normal.
 */
namespace RalsaRo.Geometry3D;

public struct PlaneD
{
	public Double3 Normal;
	public double D;

	public double PointDistanceSigned(Double3 p)
	{
		return Normal.Dot(p) - D;
	}
}
