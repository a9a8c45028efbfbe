/*
 * Drives a GLSurfaceView. It asks for a GLES 3 context and compiles a textured-quad program and a
 * flat-colour mesh program when the surface is created. On each frame it runs work queued from
 * other threads, then deletes GL objects released elsewhere. Code off the GL thread goes through
 * RunInContext, while RenderQuads and Render3DMeshes must run on the GL thread itself.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Android.Opengl;
using Common.DependencyServices;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace Common.Droid.GLRenderer
{
    public class Renderer : Java.Lang.Object, GLSurfaceView.IRenderer
    {
        /// <summary>
        /// Thread-static, so only the GL thread sees it set and every other thread reads false.
        /// </summary>
        [ThreadStatic]
        private static bool inGLContext;

        private readonly GLSurfaceView view;
        private readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
        private int quadProgram = -1, meshProgram = -1;

        public static bool InGLContext => inGLContext;

        public static bool GLES3 { get; private set; }

        public static string Extensions { get; private set; } = "";

        public Renderer(GLSurfaceView view)
        {
            this.view = view;
            // The client version has to be set before SetRenderer, which starts the render thread.
            view.SetEGLContextClientVersion(3);
            view.SetRenderer(this);
        }

        public void RunInContext(Action action)
        {
            // On the GL thread the action runs at once; elsewhere it is queued, and RequestRender
            // schedules a frame that drains the queue.
            if (InGLContext)
            {
                action();
                return;
            }
            pending.Enqueue(action);
            view.RequestRender();
        }

        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
            inGLContext = true;
            // Example: a version string starting "OpenGL ES 3.2" sets GLES3, and a null string
            // counts as empty.
            GLES3 = (GL.GetString(StringName.Version) ?? "").StartsWith("OpenGL ES 3", StringComparison.Ordinal);
            Extensions = GL.GetString(StringName.Extensions) ?? "";

            // The quad shader interpolates between the corners in positions by inpos in 0..1, so
            // inpos (1,0) lands at (positions.z, positions.y) in clip space.
            quadProgram = GLHelper.CreateProgram(
                "attribute vec2 inpos;\nuniform vec4 positions, uvs;\nvarying vec2 tc;\nvoid main() { gl_Position = vec4(mix(positions.xy, positions.zw, inpos), 0.0, 1.0); tc = mix(uvs.xy, uvs.zw, inpos); }\n",
                "precision mediump float;\nvarying vec2 tc;\nuniform sampler2D tex;\nvoid main() { gl_FragColor = texture2D(tex, tc); }\n",
                false, new[] { "inpos" });
            meshProgram = GLHelper.CreateProgram(
                "uniform highp mat4 WorldViewProjection;\nattribute highp vec3 vPosition;\nvoid main() { gl_Position = WorldViewProjection * vec4(vPosition, 1.0); }\n",
                "precision mediump float;\nuniform vec4 color;\nvoid main() { gl_FragColor = color; }\n",
                false, new[] { "vPosition" });
        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            GL.Viewport(0, 0, width, height);
        }

        public void OnDrawFrame(IGL10 gl)
        {
            inGLContext = true;
            // Queued actions run in order first, then names released off this thread are deleted.
            while (pending.TryDequeue(out var action))
                action();
            GLDisposeQueue.Flush();
        }

        public void RenderQuads(TexturedQuad[] quads)
        {
            QuadRenderer.RenderNoShader(quads, quadProgram);
            // Unbinding stops later drawing from sampling the last quad's texture.
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        public void Render3DMeshes(Mesh3D[] meshes, Matrix4 viewProjection)
        {
            GL.UseProgram(meshProgram);
            GL.UniformMatrix4(GL.GetUniformLocation(meshProgram, "WorldViewProjection"), false, ref viewProjection);
            int colorHandle = GL.GetUniformLocation(meshProgram, "color");
            // Index 0 stands for vPosition, so that attribute must sit at location 0 in
            // meshProgram.
            GL.EnableVertexAttribArray(0);
            foreach (var mesh in meshes)
            {
                GL.Uniform4(colorHandle, mesh.Color);
                // Pinned so the collector cannot move the array while DrawArrays reads it; each
                // mesh is drawn as a triangle list.
                var vertexPin = GCHandle.Alloc(mesh.Vertices, GCHandleType.Pinned);
                GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 0, vertexPin.AddrOfPinnedObject());
                GL.DrawArrays(BeginMode.Triangles, 0, mesh.Vertices.Length);
                vertexPin.Free();
            }
            GL.DisableVertexAttribArray(0);
        }
    }
}
