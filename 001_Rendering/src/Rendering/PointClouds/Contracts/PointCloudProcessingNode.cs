using System.Collections.Generic;

namespace BimServer.Rendering.PointClouds.Contracts
{
  /// <summary>
  /// A node of the point cloud's tree: "root" or "x_y_z" grid cell at its layer.
  /// </summary>
  public class PointCloudProcessingNode
  {
	public string Key { get; set; }
	public int Layer { get; set; }
	public List<PointCloudProcessingNode> Children { get; set; } = new List<PointCloudProcessingNode>();
  }
}
