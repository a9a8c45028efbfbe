/*
 * Hides the soft keyboard whenever the list intercepts a touch, then leaves touch handling to the
 * standard list renderer.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Common.Droid.Utilities;

namespace Common.Droid.CustomRenderers
{
    public class ExtendedListViewRenderer : ListViewRenderer
    {
        public ExtendedListViewRenderer(Context context) : base(context)
        {

        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Runs on every intercepted touch event, before the list decides whether to take the
            // gesture.
            Utils.HideKeyboard(null);
            return base.OnInterceptTouchEvent(ev);
        }
    }
}
