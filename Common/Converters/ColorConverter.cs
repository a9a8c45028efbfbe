/*
 * Turns a numeric binding value into a Xamarin.Forms colour, with null giving Color.Default;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Converters
{
    // The server sends a colour as 0xAARRGGBB; one without alpha (0xRRGGBB) is opaque
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Color.Default : UIntToColor(System.Convert.ToUInt32(value, CultureInfo.InvariantCulture));
        }

        public static Color UIntToColor(uint argb)
        {
            // An alpha byte of 0 counts as opaque, so 0x00FF8000 and 0xFFFF8000 both give opaque
            // orange (red 255, green 128, blue 0).
            int alpha = (int)(argb >> 24);
            return Color.FromRgba((int)((argb >> 16) & 0xFF), (int)((argb >> 8) & 0xFF), (int)(argb & 0xFF), alpha == 0 ? 255 : alpha);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
