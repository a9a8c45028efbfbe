using System.Collections.Generic;

namespace BimServer.Rendering.PointClouds.Contracts
{
  // Key is "root" or "x_y_z", the grid cell at its layer
  public class PointCloudProcessingNode
  {
	public string Key { get; set; }
	public int Layer { get; set; }
	/// <summary>
	/// Children starts as an empty list rather than null.
	/// </summary>
	public List<PointCloudProcessingNode> Children { get; set; } = new List<PointCloudProcessingNode>();
  }
}
