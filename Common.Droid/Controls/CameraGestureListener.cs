/*
 * Forwards each confirmed single tap, meaning one not followed by a second tap, to the camera
 * surface's tap-to-focus handler and marks the tap handled.
 */
using Android.Views;

namespace Common.Droid.Controls
{
    public class CameraGestureListener : GestureDetector.SimpleOnGestureListener
    {
        private readonly CameraPreviewSurface CameraView;

        public CameraGestureListener(CameraPreviewSurface cameraPreview)
        {
            CameraView = cameraPreview;
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            CameraView.OnFocus(e);
            return true;
        }
    }
}
