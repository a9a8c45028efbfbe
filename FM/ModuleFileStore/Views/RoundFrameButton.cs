/*
 * Sets up a fixed-size round button in green with a white tint.
 */
using Common.Controls;
using Xamarin.Forms;
using Common.Utilities;

namespace FM.ModuleFileStore.Views
{
    public class RoundFrameButton : FrameButton
    {
        public RoundFrameButton()
        {
            double rbSize = 50;
            // A corner radius of half the side, 25 for the 50-unit square, makes the frame a
            // circle.
            CornerRadius = (float)rbSize / 2f;
            // Keeping width and height equal keeps the shape a circle rather than a pill.
            WidthRequest = HeightRequest = rbSize;
            BackgroundColor = CalbedexUtil.CalbedexGreenColor;
            TintColor = Color.White;
        }
    }
}
