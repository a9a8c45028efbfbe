/*
 * A BoxView with a requested height of one unit, for use as a thin dividing line.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class Hairline : BoxView
    {
        public Hairline()
        {
            HeightRequest = 1;
        }
    }
}
