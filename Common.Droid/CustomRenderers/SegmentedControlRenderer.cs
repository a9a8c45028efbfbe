/*
 * Renders a SegmentedControl with a native SegmentedControl_Android built once for the first
 * non-null element.
 */
using System.ComponentModel;
using Android.Content;
using Common.Controls;
using Common.Droid.Controls;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.CustomRenderers
{
    public class SegmentedControlRenderer : ViewRenderer<SegmentedControl, SegmentedControl_Android>
    {
        public SegmentedControlRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<SegmentedControl> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new SegmentedControl_Android(Context, e.NewElement));
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only changes to Children are passed on, to UpdateChildren; this assumes the native
            // control already exists when the property changes.
            if (e.PropertyName == SegmentedControl.ChildrenProperty.PropertyName)
            {
                Control.UpdateChildren();
            }
        }
    }
}
