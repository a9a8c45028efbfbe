/*
 * Shows a full-size camera preview and decodes each preview frame as a QR code, raising
 * QrScanResult with the text. A result equal to the previous one is suppressed. A code held in
 * view is therefore reported once, but it can be reported again after a different code is read.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using ApxLabs.FastAndroidCamera;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Common.Droid.Controls.QrScanner
{
    public class QrScannerView_Android : FrameLayout
    {
        private readonly CameraPreviewSurface Preview;
        private readonly QRCodeReader Reader = new QRCodeReader();
        private string LastResult;

        public event EventHandler<string> QrScanResult;

        public QrScannerView_Android(Context context) : base(context)
        {
            Preview = new CameraPreviewSurface(context, true);
            Preview.PreviewFrameReady += Preview_PreviewFrameReady;
            Preview.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            AddView(Preview);
        }

        private void Preview_PreviewFrameReady(object sender, FastJavaByteArray frame)
        {
            var size = Preview.Camera?.GetParameters().PreviewSize;
            // A frame shorter than width × height cannot hold the luminance plane the decoder
            // reads, and without a camera no size is known, so both are skipped.
            if (size == null || frame.Count < size.Width * size.Height)
                return;

            // Copies the Java-backed frame into a managed array one byte at a time.
            var luminance = new byte[frame.Count];
            for (var i = 0; i < luminance.Length; i++)
                luminance[i] = frame[i];

            var source = new PlanarYUVLuminanceSource(luminance, size.Width, size.Height, 0, 0, size.Width, size.Height, false);
            var result = Reader.decode(new BinaryBitmap(new HybridBinarizer(source)));
            if (result == null || result.Text == LastResult)
                return;

            LastResult = result.Text;
            QrScanResult?.Invoke(this, result.Text);
        }

        /// <summary>
        /// Matches the EventHandler signature so it can be attached to an event directly.
        /// </summary>
        public void OnTurnFlashOnOff(object sender, EventArgs e)
        {
            Preview.ToggleFlash();
        }

        public void Stop()
        {
            Preview.Stop();
        }
    }
}
