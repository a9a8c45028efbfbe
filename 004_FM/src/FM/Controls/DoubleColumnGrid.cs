using Xamarin.Forms;

namespace FM.Controls
{
    /// <summary>The grid of a report card on a wide screen: two key and value pairs a row (four columns).</summary>
    public class DoubleColumnGrid : SingleColumnGrid
    {
        public DoubleColumnGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
    }
}
