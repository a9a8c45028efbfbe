/*
 * Fetches point cloud data over HTTP. Packet bytes for a node go through an optional local disk
 * cache and are copied into a caller-owned buffer. The processing data and node tree JSON files
 * are downloaded and parsed by the injected deserializer.
 */
using System;
using System.IO;
using System.Net;
using BimServer.Rendering.PointClouds.Contracts;

namespace BimServer.Rendering.PointClouds.Loading
{
  public class PointCloudWebService
  {
	private readonly IJsonDeserializer JsonDeserializer;

	public PointCloudWebService(IJsonDeserializer jsonDeserializer)
	{
	  JsonDeserializer = jsonDeserializer;
	}

	private static byte[] Download(string url)
	{
	  using (var client = new WebClient())
		return client.DownloadData(url);
	}

	/// <summary>
	/// Returns the number of valid bytes. The buffer is replaced only when too small and is never
	/// shrunk, so bytes past the returned length are left over from earlier calls.
	/// </summary>
	public int GetCompressedPointsBuffer(PointRenderNode node, string cacheDir, ref byte[] buffer)
	{
	  var localPath = PointCloudPacketUtilities.LocalCacheFilePath(node, cacheDir);
	  byte[] data;
	  // A null local path turns disk caching off; otherwise a downloaded packet is written to disk
	  // so the next call reads it locally.
	  if (localPath != null && File.Exists(localPath))
	  {
		data = File.ReadAllBytes(localPath);
	  }
	  else
	  {
		data = Download(PointCloudPacketUtilities.WebCacheFilePath(node));
		if (localPath != null)
		{
		  Directory.CreateDirectory(cacheDir);
		  File.WriteAllBytes(localPath, data);
		}
	  }

	  if (buffer.Length < data.Length)
	  {
		buffer = new byte[data.Length];
	  }
	  Buffer.BlockCopy(data, 0, buffer, 0, data.Length);
	  return data.Length;
	}

	/// <summary>
	/// path must already end with a separator, since the file name is appended directly.
	/// </summary>
	public PointCloudProcessingData GetProcessingData(string path)
	{
	  return JsonDeserializer.Deserialize<PointCloudProcessingData>(System.Text.Encoding.UTF8.GetString(Download(path + "processingdata.json")));
	}

	public PointCloudProcessingNode GetProcessingNodes(string path)
	{
	  return JsonDeserializer.Deserialize<PointCloudProcessingNode>(System.Text.Encoding.UTF8.GetString(Download(path + "processingnodes.json")));
	}
  }
}
