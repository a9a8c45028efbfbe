using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedContentPage : ContentPage
    {
        /// <summary>The page was popped off its <see cref="ExtendedNavigationPage"/>.</summary>
        public event EventHandler Popped;

        /// <summary>Releases what the page holds (images, subscriptions) once it has left its navigation stack.</summary>
        public virtual void DisposePage()
        {
        }

        /// <summary>Shows these toolbar items instead of the page's current ones.</summary>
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

        protected internal void OnPopped()
        {
            Popped?.Invoke(this, EventArgs.Empty);
            DisposePage();
        }
    }
}
