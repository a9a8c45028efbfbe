/*
 * Holds drawing settings shared by 2D meshes: colour, optional texture, line width, optional depth
 * and topology, defaulting to width 1 and triangle lists.
 */
using Common.DependencyServices;

namespace Common.Droid.GLRenderer
{
    public abstract class Colored2DMeshBase
    {
        public enum PrimitiveTopology
        {
            PointList,
            LineList,
            TriangleList
        }

        public uint Color;
        public Texture Texture;
        public float LineWidth = 1;
        public float? Depth;
        public PrimitiveTopology Topology = PrimitiveTopology.TriangleList;
    }
}
