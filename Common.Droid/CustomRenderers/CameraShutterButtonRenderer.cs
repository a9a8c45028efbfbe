/*
 * Renders a shutter-button element as a clickable native layout with a fixed photo icon. A native
 * click executes the element's Command with a null parameter. The renderer subscribes to Click
 * when an element arrives and unsubscribes in Detach, which runs on every element change and on
 * dispose, so exactly one handler stays attached.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Common.Controls;
using Common.Droid.Controls;

namespace Common.Droid.CustomRenderers
{
    public class CameraShutterButtonRenderer : ViewRenderer<CameraShutterButton, CameraShutterButton_Android>
    {
        /// <summary>
        /// Makes Dispose run its cleanup once.
        /// </summary>
        private bool IsDisposed;
        private CameraShutterButton_Android CurrentControl;
        private CameraShutterButton CurrentElement;

        public CameraShutterButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraShutterButton> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                // Unhooks first, so reusing the same native control never stacks a second Click
                // handler.
                Detach();
                CurrentElement = e.NewElement;

                if (Control == null)
                {
                    CurrentControl = new CameraShutterButton_Android(Context); 
                    SetNativeControl(CurrentControl);
                }

                CurrentControl.Click += Control_Clicked;
            }
        }

        private void Control_Clicked(object sender, System.EventArgs e)
        {
            // Reads the renderer's current Element; a button with no Command ignores the tap.
            Element.Command?.Execute(null);
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            if (disposing)
            {
                Detach();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            // Only the control is needed, because the handler belongs to the renderer rather than
            // to the element.
            if (CurrentControl != null)
            {
                CurrentControl.Click -= Control_Clicked;
            }
        }
    }

    public class CameraShutterButton_Android : RelativeLayout
    {
        ImageView ivIcon;

        public CameraShutterButton_Android(Context context) : base(context)
        {
            View.Inflate(Context, Resource.Layout.camera_shutter_button, this);

            ivIcon = FindViewById<ImageView>(Resource.Id.ivIcon);

            ivIcon.SetImageResource(Resource.Drawable.TakePhotoButton);

            // Makes the layout itself respond to taps, so the renderer's Click handler fires.
            this.Clickable = true;
        }
    }
}
