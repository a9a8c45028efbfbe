/*
 * Grid whose constructor adds two star-width columns of weight 1, so the two share the available
 * width equally.
 */
using Xamarin.Forms;

namespace FM.Controls
{
    public class SingleColumnGrid : Grid
    {
        public SingleColumnGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
    }
}
