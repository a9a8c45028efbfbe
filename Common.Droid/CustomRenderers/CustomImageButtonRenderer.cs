/*
 * Applies the tint colour attached through ImageExtensions to an ImageButton's image, once when
 * the element attaches and again whenever the tint or Source changes. The drawable used is the
 * renderer's own, because this renderer is the native image button.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Common.Extensions;
using Common.Droid.Utilities;
using System.ComponentModel;

namespace Common.Droid.CustomRenderers
{
    public class CustomImageButtonRenderer : ImageButtonRenderer
    {
        public CustomImageButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);

            SetTint();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A new Source brings a new drawable without the tint, so the tint is applied again.
            if (e.PropertyName == ImageExtensions.TintColorProperty.PropertyName ||
                e.PropertyName == ImageButton.SourceProperty.PropertyName)
            {
                SetTint();
            }
        }

        private void SetTint()
        {
            if (Element == null)
                return;

            Color color = Element.GetTintColor();
            var drawable = Drawable;
            // Nothing is tinted until a drawable exists; a later Source change calls SetTint
            // again.
            if (drawable != null)
            {
                ImageViewUtilities.SetTintColor(drawable, color);
            }
        }
    }
}
