namespace BimServer.Rendering.PointClouds.Contracts
{
  public class ViewCaptureElement
  {
	// The prefix of the packets' "level/key.gzip"
	public string CachePath { get; set; }
  }
}
