using OpenTK;

namespace Common.Droid.GLRenderer
{
    /// <summary>A triangle list in one color.</summary>
    public class Mesh3D
    {
        public Vector3[] Vertices;
        public Vector4 Color = Vector4.One;
    }
}
