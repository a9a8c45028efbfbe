/*
 * Renders a photo form entry thumbnail with a native PhotoView.
 */
using Android.Content;
using Common.Controls.Form.Entries;
using Common.Droid.Controls;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.CustomRenderers
{
    public class PhotoViewRenderer : ViewRenderer<PhotoFormEntry.Thumbnail, PhotoView>
    {
        public PhotoViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<PhotoFormEntry.Thumbnail> e)
        {
            base.OnElementChanged(e);

            // The native view is built once, from the first non-null element's entry and photo;
            // later element changes reuse it.
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new PhotoView(Context, e.NewElement.Entry, e.NewElement.Photo));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Images are released only on explicit disposal, and before base.Dispose tears down
            // the control.
            if (disposing)
            {
                Control?.DisposeImages();
            }

            base.Dispose(disposing);
        }
    }
}
