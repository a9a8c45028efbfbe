/*
 * Grid whose constructor appends two equal star-width columns after those that the
 * SingleColumnGrid base constructor has already added.
 */
using Xamarin.Forms;

namespace FM.Controls
{
    public class DoubleColumnGrid : SingleColumnGrid
    {
        public DoubleColumnGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
    }
}
