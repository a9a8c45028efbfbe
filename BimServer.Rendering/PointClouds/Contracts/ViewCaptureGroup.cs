/*
 * Declares an empty class with no members.
 */
namespace BimServer.Rendering.PointClouds.Contracts
{
  public class ViewCaptureGroup
  {
  }
}
