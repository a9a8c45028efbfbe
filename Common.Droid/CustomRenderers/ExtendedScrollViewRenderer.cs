/*
 * Lets an ExtendedScrollView switch scrolling off by vetoing touches in the native scroll view.
 * The renderer caches the element's ScrollingEnabled flag and refreshes it through
 * PropertyChanged. When the flag is off, the touch handlers return false instead of scrolling.
 * Detach unhooks the property listener on element change and on dispose.
 */
using System.ComponentModel;

using Android.Content;
using Android.Views;

using Common.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Common.Droid.CustomRenderers
{
    public class ExtendedScrollViewRenderer : ScrollViewRenderer
    {
        private ExtendedScrollView ExtendedScrollView;
        /// <summary>
        /// Defaults to true, so an element that is not an ExtendedScrollView scrolls normally.
        /// </summary>
        private bool ScrollEnabled = true;

        private bool _disposed;

        public ExtendedScrollViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // Unhooks the previously stored element before ExtendedScrollView is reassigned.
            if (ExtendedScrollView != null)
                Detach();

            if (e.NewElement != null)
            {
                ExtendedScrollView = Element as ExtendedScrollView;
                if (ExtendedScrollView != null)
                {
                    ExtendedScrollView.PropertyChanged += ExtendedScrollView_PropertyChanged;
                    ScrollEnabled = ExtendedScrollView.ScrollingEnabled;
                }
            }

            // An old element is unhooked here too, unless it is the same instance that was just
            // subscribed.
            if (e.OldElement is ExtendedScrollView oldScrollView && oldScrollView != ExtendedScrollView)
                oldScrollView.PropertyChanged -= ExtendedScrollView_PropertyChanged;
        }

        private void ExtendedScrollView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by the property name string, so it must equal the element's property name
            // exactly.
            if (e.PropertyName == "ScrollingEnabled")
                ScrollEnabled = ExtendedScrollView.ScrollingEnabled;
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    // With scrolling disabled, Down and Move are refused; all other actions still
                    // reach the base renderer.
                    return ScrollEnabled && base.OnTouchEvent(ev);
                default:
                    return base.OnTouchEvent(ev);
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // With scrolling disabled, the view never intercepts, so child views receive the
            // touches.
            return ScrollEnabled && base.OnInterceptTouchEvent(ev);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Makes Dispose run its cleanup once.
            _disposed = true;

            if (disposing)
                Detach();

            base.Dispose(disposing);
        }

        private void Detach()
        {
            if (ExtendedScrollView != null)
            {
                ExtendedScrollView.PropertyChanged -= ExtendedScrollView_PropertyChanged;
            }
        }
    }
}
