using System;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A list view that can be told to scroll to a row by its index.</summary>
    public class CustomListView : ListView
    {
        public event EventHandler<int> ScrollToRowEvent;

        public void ScrollToRow(int index)
        {
            ScrollToRowEvent?.Invoke(this, index);
        }
    }
}
