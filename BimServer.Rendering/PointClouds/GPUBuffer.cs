/*
 * Holds a GPU buffer and its point count; disposing skips a buffer that is already disposed.
 */
using System;

namespace BimServer.Rendering.PointClouds
{
	public class GPUBuffer : IDisposable
	{
		public GPUBufferInterface Buffer;
		public int PointCount;
		public void Dispose()
		{
			if (!Buffer.IsDisposed)
				Buffer.Dispose();
		}
	}
}
