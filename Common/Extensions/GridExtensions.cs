/*
 * Sets a view's row, column and spans before adding it to the grid, so the grid lays it out at
 * that position from the start.
 */
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class GridExtensions
    {
        public static void AddChild(this Grid grid, View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }
    }
}
