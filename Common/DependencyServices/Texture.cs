/*
 * Serves as the base for platform textures, which record width, height and a source string and
 * must release their resources in Dispose.
 */
using System;

namespace Common.DependencyServices
{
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

        public string Source { get; }

        public abstract void Dispose();
    }
}
