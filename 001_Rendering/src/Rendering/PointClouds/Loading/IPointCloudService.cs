using System;

namespace BimServer.Rendering.PointClouds.Loading
{
  public interface IPointCloudService
  {
	/// <summary>
	/// Gets the node's points and hands the decoded buffer, its length and the point count to downloadCompletedAction.
	/// </summary>
	void GetPointsBuffer(PointRenderNode node, Action<byte[], int, int> downloadCompletedAction, string cacheDir, ref byte[] primaryScratchBuffer, ref byte[] secondaryScratchBuffer);
  }
}
