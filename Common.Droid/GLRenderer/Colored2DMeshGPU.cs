/*
 * Disposable 2D mesh with an optional 3×3 transform; subclasses supply the release.
 */
using System;
using RalsaRo.Geometry2D;

namespace Common.Droid.GLRenderer
{
    public abstract class Colored2DMeshGPU : Colored2DMeshBase, IDisposable
    {
        public Float3x3? Transform;

        public abstract void Dispose();
    }
}
