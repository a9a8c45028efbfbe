/*
 * Yields true only for a string with at least one non-whitespace character; null, blank text and
 * values that aren't strings give false, and converting back is unsupported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Converters
{
    public class StringNonEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
