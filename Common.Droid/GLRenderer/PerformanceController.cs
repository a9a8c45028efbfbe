/*
 * Counts frames and logs the frame rate about once a second, provided Tick is called every frame.
 */
using System.Diagnostics;
using Android.Util;

namespace Common.Droid.GLRenderer
{
    public class PerformanceController
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private int frames;

        public void Tick()
        {
            frames++;
            if (watch.ElapsedMilliseconds < 1000)
                return;
            // Example: 45 frames over 1020 ms logs "44.1 fps".
            Log.Debug(nameof(PerformanceController), $"{frames * 1000.0 / watch.ElapsedMilliseconds:0.0} fps");
            frames = 0;
            watch.Restart();
        }
    }
}
