/*
 * Draws textured rectangles with a caller-supplied program that has an inpos attribute plus
 * positions and uvs uniforms; each quad sets those uniforms and draws one strip.
 */
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace Common.Droid.GLRenderer
{
    public static class QuadRenderer
    {
        /// <summary>
        /// The corner order (0,0), (1,0), (0,1), (1,1) forms a triangle strip of two triangles
        /// covering the unit square.
        /// </summary>
        private static readonly float[] UnitSquare = { 0, 0, 1, 0, 0, 1, 1, 1 };

        public static void RenderNoShader(TexturedQuad[] quads, int program)
        {
            GL.UseProgram(program);
            GL.ActiveTexture(TextureUnit.Texture0);
            int inpos = GL.GetAttribLocation(program, "inpos");
            GL.EnableVertexAttribArray(inpos);
            // GL reads this client-side array at draw time, so it stays pinned until the loop
            // ends.
            var squarePin = GCHandle.Alloc(UnitSquare, GCHandleType.Pinned);
            GL.VertexAttribPointer(inpos, 2, VertexAttribPointerType.Float, false, 0, squarePin.AddrOfPinnedObject());
            foreach (var quad in quads)
            {
                (quad.texture as GLTexture)?.Bind();
                // A quad whose texture is not a GLTexture draws with whatever texture is still
                // bound.
                GL.Uniform4(GL.GetUniformLocation(program, "positions"), new Vector4(quad.x1, quad.y1, quad.x2, quad.y2));
                GL.Uniform4(GL.GetUniformLocation(program, "uvs"), new Vector4(quad.u1, quad.v1, quad.u2, quad.v2));
                GL.DrawArrays(BeginMode.TriangleStrip, 0, 4);
            }
            squarePin.Free();
            GL.DisableVertexAttribArray(inpos);
        }
    }
}
