/*
 * Image that keeps itself square by requesting a height equal to each positive allocated width.
 */
using Xamarin.Forms;

namespace FMApp.Common.Controls
{
    public class SquareImageView : Image
    {
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && HeightRequest != width)
                HeightRequest = width;
        }
    }
}
