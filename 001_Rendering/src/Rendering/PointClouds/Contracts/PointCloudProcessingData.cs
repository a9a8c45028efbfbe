namespace BimServer.Rendering.PointClouds.Contracts
{
  /// <summary>
  /// How a point cloud was cut into nodes: the edge length of a level 0 node (halved per level), the number of
  /// levels, and the colour channels per point (0, 1 or 3).
  /// </summary>
  public class PointCloudProcessingData
  {
	public double Step { get; set; }
	public int NumberOfLayers { get; set; }
	public int ColorMode { get; set; }
  }
}
