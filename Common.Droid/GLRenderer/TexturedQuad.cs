/*
 * Holds a clip-space rectangle x1..y2 with texture coordinates u1..v2 and the texture to draw.
 */
using Common.DependencyServices;

namespace Common.Droid.GLRenderer
{
    public class TexturedQuad
    {
        public Texture texture;
        public float u1, u2, v1, v2;
        public float x1, x2, y1, y2;
    }
}
