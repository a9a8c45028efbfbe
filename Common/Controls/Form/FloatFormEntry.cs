/*
 * Form entry for an optional decimal number, edited as text in TypedValue and held as a double in
 * Value. Text is parsed with the current culture after swapping in its decimal separator, and
 * empty text means null. Input above MaxValue is rolled back to the previous text. Each side
 * updates the other only when the two differ, which ends the round trip.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class FloatFormEntry : FormEntry<double?>
    {
        public static readonly BindableProperty TypedValueProperty = BindableProperty.Create(nameof(TypedValue), typeof(string), typeof(FloatFormEntry), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((FloatFormEntry)bindable).TypedValueChanged((string)oldValue, (string)newValue));

        public FloatFormEntry()
        {
        }

        public FloatFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        public string TypedValue
        {
            get => (string)GetValue(TypedValueProperty);
            set => SetValue(TypedValueProperty, value);
        }

        /// <summary>
        /// Upper limit applied in TypedValueChanged; null means no limit.
        /// </summary>
        public double? MaxValue { get; set; }

        /// <summary>
        /// This class only stores SelectAllOnFocus and FocusOnCreate.
        /// </summary>
        public bool SelectAllOnFocus { get; set; }

        public bool FocusOnCreate { get; set; }

        static double? Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Accepts either '.' or ',' as the decimal mark: with a "," culture, "1.5" becomes
            // "1,5"; with a "." culture, "1,5" becomes "1.5".
            var normalized = text.Trim().Replace(separator == "," ? "." : ",", separator);
            return double.TryParse(normalized, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : (double?)null;
        }

        void TypedValueChanged(string oldText, string text)
        {
            var value = Parse(text);
            // A lifted comparison with null on either side is false, so no limit applies then;
            // with MaxValue 10, typing "12" restores the old text, which re-enters this handler.
            if (value > MaxValue)
            {
                TypedValue = oldText;
                return;
            }
            // Unlike the duration entry, unparseable text sets Value to null.
            if (value != Value)
                Value = value;
        }

        protected override void OnValueChanged(double? value)
        {
            // Keeps text the user typed that already means this value, e.g. "1.50" for 1.5;
            // otherwise writes the culture's default formatting.
            if (Parse(TypedValue) != value)
                TypedValue = value?.ToString(CultureInfo.CurrentCulture);
            base.OnValueChanged(value);
        }

        protected override Cell CreateCell()
        {
            var cell = new EntryCell { Keyboard = Keyboard.Numeric };
            cell.SetBinding(EntryCell.LabelProperty, nameof(Label));
            cell.SetBinding(EntryCell.PlaceholderProperty, nameof(Placeholder));
            cell.SetBinding(EntryCell.TextProperty, nameof(TypedValue), BindingMode.TwoWay);
            return cell;
        }
    }
}
