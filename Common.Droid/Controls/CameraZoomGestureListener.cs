/*
 * Passes each pinch step's scale factor to the camera surface's zoom handler and returns true, so
 * the detector measures the next factor from this step's span.
 */
using Android.Content;
using Android.Views;

namespace Common.Droid.Controls
{
    public class CameraZoomGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        private readonly CameraPreviewSurface CameraView;

        public CameraZoomGestureListener(CameraPreviewSurface cameraView)
        {
            CameraView = cameraView;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            CameraView.OnZoom(detector.ScaleFactor);
            return true;
        }
    }
}
