using OpenTK;

namespace Common.Droid.GLRenderer
{
    /// <summary>
    /// Vertices form a triangle list, three per triangle. Color defaults to opaque white.
    /// </summary>
    public class Mesh3D
    {
        public Vector3[] Vertices;
        public Vector4 Color = Vector4.One;
    }
}
