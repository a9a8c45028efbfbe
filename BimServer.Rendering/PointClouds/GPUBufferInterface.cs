/*
 * Declares a disposable buffer that reports whether it is loaded and disposed.
 */
using System;

namespace BimServer.Rendering.PointClouds
{
	public interface GPUBufferInterface : IDisposable
	{
		bool IsLoaded { get; }
		bool IsDisposed { get; }
	}
}
