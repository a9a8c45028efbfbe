using RalsaRo.Geometry2D;

namespace Common.Droid.GLRenderer
{
    /// <summary>A 2D mesh kept in memory, drawn from its vertex arrays.</summary>
    public class Colored2DMesh : Colored2DMeshBase
    {
        public Float2[] TriangleVertices;
        public Float2[] TextureCoords;
    }
}
