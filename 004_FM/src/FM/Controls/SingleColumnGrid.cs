using Xamarin.Forms;

namespace FM.Controls
{
    /// <summary>The grid of a report card on a narrow screen: one key and value pair a row (two columns).</summary>
    public class SingleColumnGrid : Grid
    {
        public SingleColumnGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
    }
}
