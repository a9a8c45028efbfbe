using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>The camera view reading QR codes: the platform view hands each code read to <see cref="OnQrScanResult"/>.</summary>
    public class QrScannerView : View
    {
        public event EventHandler FlashOnOffHandler;

        public event EventHandler<string> QrScanned;

        public void ToggleFlash()
        {
            FlashOnOffHandler?.Invoke(this, EventArgs.Empty);
        }

        public void OnQrScanResult(object sender, string text)
        {
            QrScanned?.Invoke(this, text);
        }
    }
}
