/*
 * Declares a disposable interface with no members of its own.
 */
using System;

namespace BimServer.Rendering
{
    public interface ISlimNodeGPU : IDisposable
    {
    }
}
