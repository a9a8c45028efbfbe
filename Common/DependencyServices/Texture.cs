using System;

namespace Common.DependencyServices
{
    /// <summary>
    /// An image made ready for drawing by the platform's renderer.
    /// </summary>
    public abstract class Texture : IDisposable
    {
        protected Texture(int width, int height, string source)
        {
            Width = width;
            Height = height;
            Source = source;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Where the image came from, for diagnostics.</summary>
        public string Source { get; }

        public abstract void Dispose();
    }
}
