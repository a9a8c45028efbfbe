/*
 * Collects texture, buffer and renderbuffer names for deletion under one lock. A deletion
 * requested on the GL thread happens at once. Names released on other threads stay queued until
 * Renderer.OnDrawFrame calls Flush on the GL thread.
 */
using System.Collections.Generic;
using OpenTK.Graphics.ES20;

namespace Common.Droid.GLRenderer
{
    // GL objects can only be deleted on the GL thread: released elsewhere, they wait here for the next frame
    public static class GLDisposeQueue
    {
        private static readonly object sync = new object();
        private static readonly List<int> textures = new List<int>();
        private static readonly List<int> buffers = new List<int>();
        private static readonly List<int> renderbuffers = new List<int>();

        public static void DeleteTextures(params int[] handles) => Delete(textures, handles);

        public static void DeleteBuffers(int[] handles) => Delete(buffers, handles);

        public static void DeleteRenderbuffers(IEnumerable<int> handles) => Delete(renderbuffers, handles);

        private static void Delete(List<int> queue, IEnumerable<int> handles)
        {
            // Names of zero or below are skipped, since zero is GL's empty name.
            lock (sync)
                foreach (var handle in handles)
                    if (handle > 0)
                        queue.Add(handle);
            // InGLContext is thread-static, so it is true only on the renderer's thread.
            if (Renderer.InGLContext)
                Flush();
        }

        internal static void Flush()
        {
            lock (sync)
            {
                // ToArray passes a snapshot, and the lists are cleared afterwards under the same
                // lock so each name is deleted once.
                if (textures.Count > 0)
                    GL.DeleteTextures(textures.Count, textures.ToArray());
                if (buffers.Count > 0)
                    GL.DeleteBuffers(buffers.Count, buffers.ToArray());
                if (renderbuffers.Count > 0)
                    GL.DeleteRenderbuffers(renderbuffers.Count, renderbuffers.ToArray());
                textures.Clear();
                buffers.Clear();
                renderbuffers.Clear();
            }
        }
    }
}
