namespace BimServer.Rendering.PointClouds.Contracts
{
  // A level 0 node's edge length is halved per level; a point has 0, 1 or 3 colour channels
  public class PointCloudProcessingData
  {
	/// <summary>
	/// With Step 8, nodes at level 3 have edge length 1.
	/// </summary>
	public double Step { get; set; }
	public int NumberOfLayers { get; set; }
	public int ColorMode { get; set; }
  }
}
