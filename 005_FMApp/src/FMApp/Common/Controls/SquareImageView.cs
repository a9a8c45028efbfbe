using Xamarin.Forms;

namespace FMApp.Common.Controls
{
    /// <summary>An image as high as it is wide.</summary>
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
