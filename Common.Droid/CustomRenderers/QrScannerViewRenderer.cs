/*
 * Connects a QrScannerView element to a native scanner view. The element's flash toggle drives the
 * control, and scan results from the control flow back to the element. Detach removes both
 * subscriptions on each element change and on dispose, and disposing also stops the native
 * scanner.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Common.Controls;
using Common.Droid.Controls.QrScanner;

namespace Common.Droid.CustomRenderers
{
    public class QrScannerViewRenderer : ViewRenderer<QrScannerView, QrScannerView_Android>
    {
        /// <summary>
        /// Makes Dispose run its cleanup once.
        /// </summary>
        private bool IsDisposed;
        private QrScannerView_Android CurrentControl;
        private QrScannerView CurrentElement;

        public QrScannerViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<QrScannerView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                Detach();
                CurrentElement = e.NewElement;

                // The native scanner is created once per renderer and reused for later elements.
                if (Control == null)
                {
                    CurrentControl = new QrScannerView_Android(Context); 
                    SetNativeControl(CurrentControl);
                }

                CurrentElement.FlashOnOffHandler += CurrentControl.OnTurnFlashOnOff;
                // Matched by the -= in Detach, so an outgoing element stops receiving scan
                // results.
                CurrentControl.QrScanResult += CurrentElement.OnQrScanResult;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            if (disposing)
            {
                Detach();
                // The scanner is stopped after the handlers are removed, so results produced while
                // stopping are not delivered to the element.
                Control.Stop();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            if (CurrentControl != null && CurrentElement != null)
            {
                CurrentElement.FlashOnOffHandler -= CurrentControl.OnTurnFlashOnOff;
                CurrentControl.QrScanResult -= CurrentElement.OnQrScanResult;
            }
        }
    }
}
