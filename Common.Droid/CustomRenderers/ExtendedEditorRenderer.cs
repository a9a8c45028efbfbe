/*
 * Hides the native editor's underline when an ExtendedEditor sets ShowUnderlineAndroid to false,
 * by giving the control a transparent background.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Common.Controls;

namespace Common.Droid.CustomRenderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        public ExtendedEditorRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The explicit cast throws InvalidCastException if the element is a plain Editor.
                var formsControl = (ExtendedEditor)e.NewElement;

                if (!formsControl.ShowUnderlineAndroid)
                {
                    Control.SetBackgroundResource(global::Android.Resource.Color.Transparent);
                }
            }
        }
    }
}
