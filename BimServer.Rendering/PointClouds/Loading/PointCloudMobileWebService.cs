/*
 * Adapts a PointCloudWebService into an IPointCloudService. Its point fetch downloads a gzip
 * packet, decompresses it and decodes it into positions followed by a color block, then hands the
 * result to the node's callback; the other two calls pass straight through.
 */
using System;
using BimServer.Rendering.PointClouds.Contracts;

namespace BimServer.Rendering.PointClouds.Loading
{
  public class PointCloudMobileWebService : IPointCloudService
  {
	private PointCloudWebService PointCloudWebService;
	private IJsonDeserializer JsonDeserializer;

	public PointCloudMobileWebService(IJsonDeserializer jsonDeserializer)
	{
	  JsonDeserializer = jsonDeserializer;
      this.PointCloudWebService = new PointCloudWebService(jsonDeserializer);
	}

	public void GetPointsBuffer(PointRenderNode node, Action<byte[], int, int> downloadCompletedAction, string cacheDir, ref byte[] primaryScratchBuffer, ref byte[] secondaryScratchBuffer)
	{
	  // The scratch buffers ping-pong: compressed bytes land in primary, decompress into
	  // secondary, and decode back into primary, which is what the callback receives; any of them
	  // may be swapped for a larger array via ref.
	  var rawInputByteCount = this.PointCloudWebService.GetCompressedPointsBuffer(node, cacheDir, ref primaryScratchBuffer);
	  // With zero or fewer bytes the callback is never called, so the node stays not downloaded
	  // and can be queued again.
	  if (rawInputByteCount > 0)
	  {
		PointCloudPacketUtilities.DecompressRawByteArray(primaryScratchBuffer, rawInputByteCount, ref secondaryScratchBuffer);
		PointCloudPacketUtilities.BufferLengthAndPointCount decodedResult = PointCloudPacketUtilities.DecodePointsByteArrayDeinterleavedColors(secondaryScratchBuffer, ref primaryScratchBuffer, node.PointGroup.ProcessingData.ColorMode);

		downloadCompletedAction.Invoke(primaryScratchBuffer, decodedResult.BufferLength, decodedResult.PointCount);
	  }
	}

	public PointCloudProcessingData GetProcessingData(string path)
	{
	  return this.PointCloudWebService.GetProcessingData(path);
	}

	public PointCloudProcessingNode GetProcessingNodes(string path)
	{
	  return this.PointCloudWebService.GetProcessingNodes(path);
	}
  }
}
