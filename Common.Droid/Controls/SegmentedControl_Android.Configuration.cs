/*
 * Styles one segment button from its checked state by swapping the two colours: a checked segment
 * gets a tint-coloured fill with background-coloured text and icon, and an unchecked one the
 * reverse.
 */
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Common.Droid.Utilities;

namespace Common.Droid.Controls
{
    public partial class SegmentedControl_Android
    {
        private void ConfigureRadioButton(int index, SegmentButton radioButton)
        {
            var foreground = radioButton.Checked ? BackgroundColor : TintColor;

            radioButton.SetTextColor(foreground);
            // Only the first compound drawable, the left one, is tinted.
            radioButton.GetCompoundDrawables().FirstOrDefault()?.SetColorFilter(foreground, PorterDuff.Mode.SrcIn);

            // Backgrounds of other drawable types are left unstyled; the 1 dp tint border is drawn
            // in both states.
            if (radioButton.Background is GradientDrawable background)
            {
                background.SetColor(radioButton.Checked ? TintColor : BackgroundColor);
                background.SetStroke(Utils.PixelsFromDp(1), TintColor);
            }
        }
    }
}
