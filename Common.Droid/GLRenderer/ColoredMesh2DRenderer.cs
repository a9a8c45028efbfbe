/*
 * Draws arrays of flat-coloured or textured 2D meshes with OpenGL ES 2.0, and uploads meshes into
 * GPU vertex buffers. The constructor compiles up to four shader programs. Render then walks the
 * meshes in order and re-issues program, topology, texture, transform, colour and depth state only
 * when a mesh differs from the one before it. A mesh returned by UploadGPUMesh draws from its own
 * buffers; a plain Colored2DMesh draws from its managed arrays, which are pinned for the length of
 * the draw call. Attribute 0 carries positions and attribute 1 carries texture coordinates,
 * matching the default bindings in GLHelper.CreateProgram.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Android.Graphics;

using OpenTK;
using OpenTK.Graphics.ES20;
using RalsaRo.Geometry2D;
using Java.Nio;
using Common.DependencyServices;
using Common.Droid.Utilities;

namespace Common.Droid.GLRenderer
{
    /// <summary>
    /// Holds GL program names, so it must be built and used on a thread with a current GL context.
    /// </summary>
    internal class ColoredMesh2DRenderer : IDisposable
    {
        /// <summary>
        /// Untextured program: every fragment gets the uniform colour.
        /// </summary>
        private int program;
        private int programTex;
        private int programSDF;
        private int programExternalTex;
        /// <summary>
        /// Looked up again on each program switch in Render, because uniform locations belong to
        /// one program.
        /// </summary>
        private int colorHandle;
        private int texsizeHandle;

        public ColoredMesh2DRenderer()
        {
            // The 3x3 transform is applied to (x, y, 1), so its third column carries a 2D
            // translation; the depth uniform supplies clip-space z.
            string vertexShader =
                "attribute highp vec2 vPosition;\n" +
                "uniform mat3 transform;\n" +
                "uniform highp float depth;\n" +
                "void main()\n" +
                "{\n" +
                "vec3 transformed = transform*vec3(vPosition,1.0);\n" +
                "gl_Position = vec4(transformed.xy, depth,1.0);\n" +
                "}\n";
            string fragmentShader =
                "uniform lowp vec4 color;\n" +
                "void main()\n" +
                "{\n" +
                "gl_FragColor =  color;\n" +
                "}\n";

            string vertexShaderTex =
                "attribute highp vec2 vPosition;\n" +
                "attribute highp vec2 vTexCoords;\n" +
                "uniform mat3 transform;\n" +
                "uniform highp float depth;\n" +
                "varying mediump vec2 tc;\n" +
                "void main()\n" +
                "{\n" +
                "vec3 transformed = transform*vec3(vPosition,1.0);\n" +
                "gl_Position = vec4(transformed.xy, depth,1.0);\n" +
                "tc = vTexCoords;\n" +
                "}\n";
            string fragmentShaderExternalTex =
                "#extension GL_OES_EGL_image_external : require\n" +
                "uniform samplerExternalOES tex;\n" +
                "uniform lowp vec4 color;\n" +
                "varying mediump vec2 tc;\n" +
                "void main()\n" +
                "{\n" +
                "gl_FragColor =  color*texture2D(tex,tc);\n" +
                "}\n";
            string fragmentShaderTex =
                "uniform sampler2D tex;\n" +
                "uniform lowp vec4 color;\n" +
                "varying mediump vec2 tc;\n" +
                "void main()\n" +
                "{\n" +
                "gl_FragColor =  color*texture2D(tex,tc);\n" +
                "}\n";
            // Prepended to the SDF shader so USE_DERIV is defined only when the driver exposes
            // standard derivatives.
            string derivativesExt =
                "#ifdef GL_OES_standard_derivatives\n" +
                "#define USE_DERIV\n" +
                "#extension GL_OES_standard_derivatives : enable\n" +
                "#endif\n";
            // Sharpens the distance field around its 0.5 edge. With derivatives, alpha 0.6 at one
            // texel per pixel gives 0.5 + 0.1/0.25 = 0.9; without them it gives 0.5 + 0.1*50 =
            // 5.5, which the output clamps to 1.
            string fragmentShaderSDF =
                "uniform sampler2D tex;\n" +
                "uniform lowp vec4 color;\n" +
                "uniform lowp vec2 texsize;\n" +
                "varying mediump  vec2 tc;\n" +
                "void main()\n" +
                "{\n" +
                "gl_FragColor =  color* vec4(1.0,1.0,1.0,.5+(texture2D(tex, tc).w-.5)\n" +
                "#ifdef USE_DERIV\n" +
                "/(.25*length(dFdx(tc*texsize))));\n" +
                "#else\n" +
                "*50.0);\n" +
                "#endif\n" +
                "}\n";

            program = GLHelper.CreateProgram(vertexShader, fragmentShader, false);
            programTex = GLHelper.CreateProgram(vertexShaderTex, fragmentShaderTex, false);
            programSDF = GLHelper.CreateProgram(vertexShaderTex, derivativesExt+ fragmentShaderSDF, false);
            // Stays 0 when the extension is missing, so no external-texture shader is compiled.
            programExternalTex = Renderer.Extensions.Contains("GL_OES_EGL_image_external") ? GLHelper.CreateProgram(vertexShaderTex, fragmentShaderExternalTex, false) : 0;
            colorHandle = GL.GetUniformLocation(program, "color");
        }

        /// <summary>
        /// The GL exceptions are swallowed, so disposing never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                GLHelper.DeleteProgram(program);
                GLHelper.DeleteProgram(programTex);
                GLHelper.DeleteProgram(programSDF);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// sdfshader picks the distance-field program for every textured mesh in this call.
        /// Untextured meshes always use the flat program.
        /// </summary>
        public void Render(Colored2DMeshBase[] meshes, bool sdfshader)
        {
            GL.EnableVertexAttribArray(0);
            GL.CullFace(CullFaceMode.FrontAndBack);

            BeginMode currentmode = BeginMode.Triangles;
            // -1 matches no topology, so the first mesh always sets the draw mode.
            Colored2DMeshBase.PrimitiveTopology topology = (Colored2DMeshBase.PrimitiveTopology)(-1);
            int currentprogram = -1;
            uint currentcolor = 0;
            Texture currenttexture = null;
            bool loadedIdentityTransform = false;

            int currentTransformLoc = -1;
            int currentDepthLoc = -1;
            float currentDepth = 0.0f;

            foreach (var mesh in meshes)
            {
                // Determine program and set it up
                int newprogram = mesh.Texture != null ? (sdfshader ? programSDF : programTex) : program;
                // Textures whose target is TextureExternalOes, such as those wrapped through
                // GLTexture's handle constructor, need the samplerExternalOES shader.
                if (newprogram == programTex && ((GLTexture)mesh.Texture).Target == TextureTarget.TextureExternalOes)
                    newprogram = programExternalTex;
                if (newprogram != currentprogram)
                {
                    currentprogram = newprogram;
                    GL.UseProgram(newprogram);
                    colorHandle = GL.GetUniformLocation(newprogram, "color");
                    // Inverting the colour guarantees a mismatch below, so the new program
                    // receives its colour uniform. Uniform values do not carry over between
                    // programs.
                    currentcolor = ~mesh.Color;
                    texsizeHandle = GL.GetUniformLocation(newprogram, "texsize");
                    currentTransformLoc = GL.GetUniformLocation(newprogram, "transform");
                    currentDepthLoc = GL.GetUniformLocation(newprogram, "depth");
                    GL.ActiveTexture(TextureUnit.Texture0);
                    int texloc = GL.GetUniformLocation(newprogram, "tex");
                    if (texloc >= 0)
                        GL.Uniform1(texloc, 0);
                    if (mesh.Texture != null)
                        GL.EnableVertexAttribArray(1);
                    else
                        GL.DisableVertexAttribArray(1);
                    // Forces the transform uniform to be set for the new program.
                    loadedIdentityTransform = false;
                }

                // Set primitive topology
                if (mesh.Topology != topology)
                {
                    // A topology outside the three cases leaves the previous draw mode in place.
                    topology = mesh.Topology;
                    switch (topology)
                    {
                        case Colored2DMeshBase.PrimitiveTopology.PointList:
                            currentmode = BeginMode.Points;
                            break;

                        case Colored2DMeshBase.PrimitiveTopology.LineList:
                            currentmode = BeginMode.Lines;
                            break;

                        case Colored2DMeshBase.PrimitiveTopology.TriangleList:
                            currentmode = BeginMode.Triangles;
                            break;
                    }
                }

                // Set line width
                if (mesh.Topology == Colored2DMeshBase.PrimitiveTopology.LineList)
                    GL.LineWidth(Utils.PixelDensity * mesh.LineWidth);

                // Set texture
                if (mesh.Texture != null && mesh.Texture != currenttexture)
                {
                    // Bind uploads the pixels on first use. texsize feeds the SDF derivative scale
                    // in texels.
                    currenttexture = mesh.Texture;
                    ((GLTexture)currenttexture).Bind();
                    if (texsizeHandle >= 0)
                        GL.Uniform2(texsizeHandle, new OpenTK.Vector2(mesh.Texture.Width, mesh.Texture.Height));
                }

                // vertexcount stays 0 for a mesh that is neither kind, so DrawArrays draws nothing
                // for it.
                int vertexcount = 0;
                GCHandle vertexPin = default(GCHandle);
                GCHandle texCoordPin = default(GCHandle);
                Float3x3? transform = null;
                var meshgl = mesh as Colored2DMeshGL;
                if (meshgl != null)
                {
                    // Bind GPU buffers for this mesh
                    GL.BindBuffer(BufferTarget.ArrayBuffer, meshgl.VBOHandle);
                    // With a buffer bound, the last argument is a byte offset into that buffer
                    // rather than a memory address.
                    GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, 0, 0);

                    if (meshgl.Texture != null)
                    {
                        GL.BindBuffer(BufferTarget.ArrayBuffer, meshgl.TexCoordVBOHandle);
                        GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 0, 0);
                    }

                    vertexcount = meshgl.VertexCount;
                    transform = meshgl.Transform;
                }
                else
                {
                    var colored2DMesh = mesh as Colored2DMesh;
                    if (colored2DMesh != null)
                    {
                        vertexcount = colored2DMesh.TriangleVertices.Length;
                        unsafe // Ouch! Mono-style PINNING
                        {
                            // The array must stay pinned until DrawArrays has read it, because GL
                            // keeps only the raw pointer. Both handles are freed right after the
                            // draw.
                            vertexPin = GCHandle.Alloc(colored2DMesh.TriangleVertices, GCHandleType.Pinned);
                            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, 0, vertexPin.AddrOfPinnedObject());
                            if (colored2DMesh.TextureCoords != null)
                            {
                                texCoordPin = GCHandle.Alloc(colored2DMesh.TextureCoords, GCHandleType.Pinned);
                                GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, 0, texCoordPin.AddrOfPinnedObject());
                            }
                        }
                    }
                }
                // A mesh without a transform draws with the identity. The identity is sent once
                // and reused until a mesh with its own matrix or a program switch overwrites it.
                if (transform.HasValue)
                {
                    GL.UniformMatrix3(currentTransformLoc, 1, false, transform.Value.ToArray());
                    loadedIdentityTransform = false;
                }
                else if (!loadedIdentityTransform)
                {
                    GL.UniformMatrix3(currentTransformLoc, 1, false, Float3x3.Identity.ToArray());
                    loadedIdentityTransform = true;
                }

                // Set color
                if (mesh.Color != currentcolor)
                {
                    // Colours are 0xAARRGGBB. For example, 0x80FF0000 gives alpha 128, about
                    // 0.502, with red 1 and green and blue 0. Because it is translucent, the depth
                    // test is turned on when the mesh has a depth.
                    uint alpha = (mesh.Color >> 24) & 0xff;
                    if (alpha < 0xff && mesh.Depth.HasValue)
                        GL.Enable(EnableCap.DepthTest);
                    else
                        GL.Disable(EnableCap.DepthTest);
                    // The depth test only changes together with the colour, so consecutive meshes
                    // of the same colour share the depth-test state set by the first of them.
                    GL.Uniform4(colorHandle, new Vector4(((float)((mesh.Color >> 16) & 0xFF)) / 255.0f, ((float)((mesh.Color >> 8) & 0xFF)) / 255.0f, ((float)((mesh.Color >> 0) & 0xFF)) / 255.0f, ((float)alpha) / 255.0f));
                    currentcolor = mesh.Color;
                }
                if (mesh.Depth.HasValue)
                {
                    GL.Uniform1(currentDepthLoc, mesh.Depth.Value);
                    currentDepth = mesh.Depth.Value;
                }

                // Draws vertexcount vertices from index 0 with the current mode; a triangle list
                // of 6 vertices gives 2 triangles.
                GL.DrawArrays(currentmode, 0, vertexcount);
                if (vertexPin.IsAllocated)
                    vertexPin.Free();
                if (texCoordPin.IsAllocated)
                    texCoordPin.Free();
                // Unbinding lets the next mesh's client-side pointers be read as addresses instead
                // of offsets.
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            }
            // Resets the state this method changed so later drawing starts from defaults.
            GL.Disable(EnableCap.DepthTest);
            GL.DisableVertexAttribArray(1);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        /// <summary>
        /// Creates a static buffer and unbinds it again, leaving client-side arrays usable by
        /// Render.
        /// </summary>
        private int CreateGLArrayBuffer(Float2[] array)
        {
            GL.GenBuffers(1, out int result);
            GL.BindBuffer(BufferTarget.ArrayBuffer, result);
            // Each Float2 is two 4-byte floats, so 3 vertices take 24 bytes.
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(array.Length * 4 * 2), array, BufferUsage.StaticDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            return result;
        }

        /// <summary>
        /// GPU-resident mesh. TexCoordVBOHandle stays 0 when the source mesh had no texture
        /// coordinates.
        /// </summary>
        class Colored2DMeshGL : Colored2DMeshGPU
        {
            public int VBOHandle;
            public int TexCoordVBOHandle;
            public int VertexCount;
            public bool Uploaded;
            private bool disposed;

            /// <summary>
            /// The flag lets the buffers be handed over only once, whether Dispose or the finalizer
            /// runs first. Deletion goes through GLDisposeQueue rather than direct GL calls.
            /// </summary>
            public override void Dispose()
            {
                // Delete GL buffers
                if (!disposed)
                {
                    disposed = true;
                    GLDisposeQueue.DeleteBuffers(new int[] { VBOHandle, TexCoordVBOHandle });
                }
            }

            /// <summary>
            /// Releases the buffers of meshes that were never disposed explicitly.
            /// </summary>
            ~Colored2DMeshGL()
            {
                if (!disposed)
                    Dispose();
            }
        }

        // Takes Common 2D rasterizable meshes and creates a buffer in graphics memory
        public Colored2DMeshGPU UploadGPUMesh(Colored2DMesh mesh)
        {
            // Copies the mesh's draw state. The vertex count equals the position array length,
            // because Render draws all of it with DrawArrays.
            var result = new Colored2DMeshGL()
            {
                Color = mesh.Color,
                Texture = mesh.Texture,
                LineWidth = mesh.LineWidth,
                Depth = mesh.Depth,
                Topology = mesh.Topology,
                VertexCount = mesh.TriangleVertices.Length,
                VBOHandle = CreateGLArrayBuffer(mesh.TriangleVertices),
            };
            // Render reads this buffer only when the mesh has a texture.
            if (mesh.TextureCoords != null)
                result.TexCoordVBOHandle = CreateGLArrayBuffer(mesh.TextureCoords);
            return result;
        }
    }
}
