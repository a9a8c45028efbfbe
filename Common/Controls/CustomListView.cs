/*
 * A ListView whose ScrollToRow only raises ScrollToRowEvent with the index, without checking it;
 * the scrolling itself is up to subscribers.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    public class CustomListView : ListView
    {
        public event EventHandler<int> ScrollToRowEvent;

        public void ScrollToRow(int index)
        {
            ScrollToRowEvent?.Invoke(this, index);
        }
    }
}
