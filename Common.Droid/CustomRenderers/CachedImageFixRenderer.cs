/*
 * Wraps the FFImageLoading cached image renderer so touch exceptions are reported instead of
 * escaping. It also lets a Common.Controls.CachedImage that carries a DisposeTag be disposed on
 * demand: a MessagingCenter message sent under that tag clears the image source and disposes the
 * renderer.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Common.Controls;
using Common.Utilities;
using FFImageLoading.Forms;
using FFImageLoading.Forms.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Opengl.GLSurfaceView;

namespace Common.Droid.CustomRenderers
{
    public class CachedImageFixRenderer : CachedImageRenderer
    {
        /// <summary>
        /// Message name this renderer subscribed to, kept so ExplicitDispose can unsubscribe from
        /// the same name.
        /// </summary>
        private string DisposeTag;

        public CachedImageFixRenderer() { }

        public CachedImageFixRenderer(IntPtr javaReference, JniHandleOwnership transfer) { }

        protected override void OnElementChanged(ElementChangedEventArgs<FFImageLoading.Forms.CachedImage> e)
        {
            base.OnElementChanged(e);

            //This subscription is here to fix a disposal error that was happening in the cached image of the android platform after navigating back from an image (usually R360Page)
            var cachedImage = Element as Common.Controls.CachedImage;
            if (cachedImage?.DisposeTag != null)
            {
                DisposeTag = cachedImage.DisposeTag;
                MessagingCenter.Subscribe<object>(this, DisposeTag, Dispose_CachedImage);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                return base.OnTouchEvent(e);            
            }
            catch (Exception ex)
            {
                ex.ReportError();
                // Returning false tells Android the touch was not consumed.
                return false;
            }
        }

        /// <summary>
        /// Any exception from the disposal is swallowed, so it does not propagate back to whoever
        /// sent the message.
        /// </summary>
        private void Dispose_CachedImage(object o)
        {
            try
            {
                ExplicitDispose();
            }
            catch { }
        }

        private void ExplicitDispose()
        {
            // Unsubscribes before disposing, so later messages under this tag no longer reach this
            // renderer.
            MessagingCenter.Unsubscribe<object>(this, DisposeTag);

            if (Element != null)
            {
                Element.Source = null;
            }
            Dispose(true);
        }
    }
}
