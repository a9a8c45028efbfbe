namespace BimServer.Rendering.PointClouds.Contracts
{
  public class ViewCaptureElement
  {
	/// <summary>
	/// Where the element's point cloud packets are served: the prefix of "level/key.gzip".
	/// </summary>
	public string CachePath { get; set; }
  }
}
