/*
 * Shows a shared BorderlessImageButton through a native BorderlessImageButton_Android view. The
 * renderer creates that view once, copies element state into it on attach and on every property
 * change, and turns native clicks into runs of the element's Command. Detach removes the click
 * handler before each new element subscribes, and again on disposal.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Common.Controls;
using Common.Droid.Utilities;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.CustomRenderers
{
    public class BorderlessImageButtonRenderer : ViewRenderer<BorderlessImageButton, BorderlessImageButton_Android>
    {
        /// <summary>
        /// Makes Dispose do its cleanup only once, even when it is called repeatedly.
        /// </summary>
        bool IsDisposed;
        BorderlessImageButton_Android CurrentControl;
        BorderlessImageButton CurrentElement;

        public BorderlessImageButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<BorderlessImageButton> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
                Detach();

            if (e.NewElement != null)
            {
                // Unsubscribing first keeps the handler attached only once, even when the same
                // native view is reused for a new element.
                Detach();

                CurrentElement = e.NewElement;

                if (Control == null)
                {
                    CurrentControl = new BorderlessImageButton_Android(Context, e.NewElement);
                    SetNativeControl(CurrentControl);
                }

                CurrentControl.Update(e.NewElement);

                CurrentControl.Click += Control_Clicked;
            }
        }

        /// <summary>
        /// Executes the Command with a null parameter; nothing happens when no Command is set.
        /// </summary>
        void Control_Clicked(object sender, System.EventArgs e)
        {
            (Element as Xamarin.Forms.Button).Command?.Execute(null);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Control.Update(Element);

            base.OnElementPropertyChanged(sender, e);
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

        void Detach()
        {
            if (CurrentControl != null)
            {
                CurrentControl.Click -= Control_Clicked;
            }
        }
    }
}
