/*
 * Wraps one GLES 3 any-samples-passed query. BeginQuery creates a fresh query object and EndQuery
 * closes it. HasResult polls without waiting, and DrewPixels reads the answer and frees the
 * object.
 */
using BimServer.Rendering;
using ES30 = OpenTK.Graphics.ES30;

namespace Common.Droid.GLRenderer
{
    public class OcclusionQuery
    {
        private int handle;

        public SlimNode SlimNode;
        public bool IsBoxQuery;

        public void BeginQuery()
        {
            ES30.GL.GenQueries(1, out handle);
            // The conservative target may report samples that a precise test would not.
            ES30.GL.BeginQuery(ES30.QueryTarget.AnySamplesPassedConservative, handle);
        }

        public void EndQuery()
        {
            ES30.GL.EndQuery(ES30.QueryTarget.AnySamplesPassedConservative);
        }

        public bool HasResult()
        {
            ES30.GL.GetQueryObject(handle, ES30.GetQueryObjectParam.QueryResultAvailable, out int available);
            return available != 0;
        }

        public bool DrewPixels()
        {
            // Reading the result before HasResult is true makes GL wait for it.
            ES30.GL.GetQueryObject(handle, ES30.GetQueryObjectParam.QueryResult, out int result);
            Delete();
            return result != 0;
        }

        public void Delete()
        {
            if (handle != 0)
                ES30.GL.DeleteQueries(1, ref handle);
            // Zeroing the handle makes a second Delete a no-op.
            handle = 0;
        }
    }
}
