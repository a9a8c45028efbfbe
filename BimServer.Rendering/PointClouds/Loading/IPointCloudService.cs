/*
 * Declares a contract that fetches a node's point data using caller-owned scratch buffers and
 * reports through a callback taking a byte array and two integers.
 */
using System;

namespace BimServer.Rendering.PointClouds.Loading
{
  public interface IPointCloudService
  {
	void GetPointsBuffer(PointRenderNode node, Action<byte[], int, int> downloadCompletedAction, string cacheDir, ref byte[] primaryScratchBuffer, ref byte[] secondaryScratchBuffer);
  }
}
