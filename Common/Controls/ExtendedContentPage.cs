/*
 * Content page that can swap its whole toolbar in one call and that runs a teardown hook when a
 * navigation page reports it popped. Popped handlers run first, then DisposePage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedContentPage : ContentPage
    {
        public event EventHandler Popped;

        /// <summary>
        /// Empty here; subclasses override it, and OnPopped calls it after the Popped handlers.
        /// </summary>
        public virtual void DisposePage()
        {
        }

        /// <summary>
        /// Clears first, so the toolbar ends up holding exactly the given items; a null sequence
        /// throws when enumerated.
        /// </summary>
        public void SetToolbarItems(IEnumerable<ToolbarItem> items)
        {
            ToolbarItems.Clear();
            foreach (var item in items)
            {
                ToolbarItems.Add(item);
            }
        }

        public void ClearToolbarItems()
        {
            ToolbarItems.Clear();
        }

        /// <summary>
        /// Protected internal so that ExtendedNavigationPage can call it from its pop handlers.
        /// </summary>
        protected internal void OnPopped()
        {
            Popped?.Invoke(this, EventArgs.Empty);
            DisposePage();
        }
    }
}
