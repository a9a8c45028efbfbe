using System;

namespace BimServer.Rendering
{
    /// <summary>
    /// The GPU buffers a renderer made for a SlimNode's data sets.
    /// </summary>
    public interface ISlimNodeGPU : IDisposable
    {
    }
}
