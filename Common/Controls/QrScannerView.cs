/*
 * Relays scanner events: ToggleFlash raises FlashOnOffHandler, and OnQrScanResult re-raises the
 * scanned text as QrScanned with this view as sender.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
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
