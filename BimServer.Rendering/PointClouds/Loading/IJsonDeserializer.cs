/*
 * Declares a contract that turns a JSON string into an instance of a requested type.
 */
namespace BimServer.Rendering.PointClouds.Loading
{
  public interface IJsonDeserializer
  {
	T Deserialize<T>(string json);
  }
}
