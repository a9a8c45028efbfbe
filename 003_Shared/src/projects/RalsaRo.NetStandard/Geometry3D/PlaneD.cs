namespace RalsaRo.Geometry3D;

/// <summary>
/// The plane of the points p with Normal.Dot(p) == D.
/// </summary>
public struct PlaneD
{
	public Double3 Normal;
	public double D;

	public double PointDistanceSigned(Double3 p)
	{
		return Normal.Dot(p) - D;
	}
}
