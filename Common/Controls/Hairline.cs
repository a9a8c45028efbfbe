using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A separator line one pixel thick.</summary>
    public class Hairline : BoxView
    {
        public Hairline()
        {
            HeightRequest = 1;
        }
    }
}
