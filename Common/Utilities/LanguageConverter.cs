/*
 * Binding converter that ignores the bound value and returns the translation of the converter
 * parameter; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Utilities
{
    public class LanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-string parameter becomes null, which the lookup returns unchanged.
            return L.T(parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
