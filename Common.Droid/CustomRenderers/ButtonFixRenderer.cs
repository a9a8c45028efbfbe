/*
 * Extends the Android button renderer so the button's compound drawables, the icons beside its
 * text, are tinted with its TextColor when the element attaches and again whenever TextColor
 * changes.
 */
using System.ComponentModel;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace Common.Droid.CustomRenderers
{
    public class ButtonFixRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            SetTint();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Xamarin.Forms.Button.TextColorProperty.PropertyName)
            {
                SetTint();
            }
        }

        

        private void SetTint()
        {
            if (Control == null || Element == null)
                return;

            var color = Element.TextColor;

            // With Color.Default the drawables keep their own colors, and this method does not
            // reset an earlier tint.
            if (color != Color.Default)
            {
                var drawables = Control.GetCompoundDrawables();
                // The array holds the left, top, right and bottom drawables, with null for any
                // side that has none.
                foreach (var drawable in drawables)
                {
                    if (drawable != null)
                        Utilities.ImageViewUtilities.SetTintColor(drawable, color);
                }
            }
        }
    }
}
