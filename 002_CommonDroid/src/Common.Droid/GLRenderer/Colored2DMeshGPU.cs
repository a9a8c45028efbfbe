using System;
using RalsaRo.Geometry2D;

namespace Common.Droid.GLRenderer
{
    /// <summary>A 2D mesh uploaded to graphics memory, drawn with its transform.</summary>
    public abstract class Colored2DMeshGPU : Colored2DMeshBase, IDisposable
    {
        public Float3x3? Transform;

        public abstract void Dispose();
    }
}
