using ApxLabs.FastAndroidCamera;
using Common.Droid.Controls;
using System;

namespace Common.Droid.Controls
{
    public class CameraEventsListener : Java.Lang.Object, INonMarshalingPreviewCallback
    {
        private readonly CameraPreviewSurface CameraView;

        public CameraEventsListener(CameraPreviewSurface cameraView)
        {
            CameraView = cameraView;
        }

        public void OnPreviewFrame(IntPtr data, Android.Hardware.Camera camera)
        {
            // The wrapper is disposed only after the frame is processed and the buffer re-queued,
            // so both calls must stay inside this block.
            using (FastJavaByteArray image = new FastJavaByteArray(data, transfer: true))
            {
                //Send the image to the CameraView for further processing
                CameraView.OnPreviewFrameReady(image);

                //In non-marshaling mode, we need to readd the buffer so that the camera can fill it again
                camera.AddCallbackBuffer(image);
            }
        }
    }
}
