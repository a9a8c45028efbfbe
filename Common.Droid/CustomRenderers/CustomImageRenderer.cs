/*
 * Extends the standard image renderer with two attached behaviours from ImageExtensions: a tint
 * colour on the drawable and a rotation animation turned on or off by a flag. Both are applied
 * when the element attaches. After that, a tint or Source change re-tints, and a rotate-flag
 * change starts or cancels the animation. The last started animation is kept so it can be
 * cancelled later.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Common.Extensions;
using Common.Droid.Utilities;

namespace Common.Droid.CustomRenderers
{
    public class CustomImageRenderer : ImageRenderer
    {
        /// <summary>
        /// Holds the most recently started animation, so turning rotation off can cancel it.
        /// </summary>
        private Android.Views.Animations.Animation rotationAnimation;

        public CustomImageRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);

            SetTint();
            SetRotate();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A new Source replaces the drawable and drops its tint, so it is re-tinted like a
            // tint change.
            if (e.PropertyName == ImageExtensions.TintColorProperty.PropertyName ||
                e.PropertyName == Image.SourceProperty.PropertyName)
            {
                SetTint();
            }
            else if (e.PropertyName == ImageExtensions.RotateProperty.PropertyName)
            {
                SetRotate();
            }
        }

        private void SetTint()
        {
            if (Control == null || Element == null)
                return;

            Color color = Element.GetTintColor();
            var drawable = Control.Drawable;
            if (drawable != null)
            {
                ImageViewUtilities.SetTintColor(drawable, color);
            }
        }

        private void SetRotate()
        {
            if (Control == null || Element == null)
                return;

            bool rotate = Element.GetRotate();

            if(rotate)
            {
                // Each time rotation is turned on, a fresh animation is loaded and replaces the
                // stored reference.
                rotationAnimation = AnimationUtils.LoadAnimation(Context, Resource.Layout.image_rotate);
                Control.StartAnimation(rotationAnimation);
            }
            else
            {
                // The null-conditional covers the case where rotation was never started.
                rotationAnimation?.Cancel();
            }
        }
    }
}
