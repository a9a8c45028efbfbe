/*
 * Lets a CustomListView scroll the native list on request. The renderer subscribes to the
 * element's ScrollToRowEvent when an element arrives, and Detach unsubscribes it on element change
 * and on dispose. Each request selects the row after the given index.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Common.Controls;

namespace Common.Droid.CustomRenderers
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        private bool IsDisposed;
        private CustomListView CurrentElement;

        public CustomListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                Detach();
                // The as-cast yields null for any element that is not a CustomListView.
                CurrentElement = e.NewElement as CustomListView;
                CurrentElement.ScrollToRowEvent += OnScrollToRowEvent;
            }
        }

        private void OnScrollToRowEvent(object sender, int itemIndex)
        {
            if (Control == null)
                return;

            // Selects the index plus one, capped at Adapter.Count. With 10 adapter items, index 3
            // selects 4 and index 12 selects 10.
            Control.SetSelection(System.Math.Min((itemIndex + 1), Control.Adapter.Count));
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Makes Dispose run its cleanup once.
            IsDisposed = true;

            if (disposing)
            {
                Detach();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            if (CurrentElement != null)
            {
                CurrentElement.ScrollToRowEvent -= OnScrollToRowEvent;
            }
        }
    }
}
