/*
 * Adds 2D triangle vertex positions and texture coordinates to the shared mesh settings.
 */
using RalsaRo.Geometry2D;

namespace Common.Droid.GLRenderer
{
    public class Colored2DMesh : Colored2DMeshBase
    {
        public Float2[] TriangleVertices;
        public Float2[] TextureCoords;
    }
}
