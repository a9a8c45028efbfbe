/*
 * Edits a nullable int in a numeric EntryCell by keeping the text property TypedValue in step with
 * the base class's Value. Typed text flows through TypedValueChanged into Value, and Value changes
 * flow back through OnValueChanged into the text. Each side writes only when it differs from the
 * other, so the two don't keep triggering each other.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class IntegerFormEntry : FormEntry<int?>
    {
        /// <summary>
        /// Two-way so the cell's Text binding can write typed text back here.
        /// </summary>
        public static readonly BindableProperty TypedValueProperty = BindableProperty.Create(nameof(TypedValue), typeof(string), typeof(IntegerFormEntry), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((IntegerFormEntry)bindable).TypedValueChanged((string)newValue));

        public IntegerFormEntry()
        {
        }

        public IntegerFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        public string TypedValue
        {
            get => (string)GetValue(TypedValueProperty);
            set => SetValue(TypedValueProperty, value);
        }

        void TypedValueChanged(string text)
        {
            // Parses with the current culture. For example "12" gives 12, while "", null or "abc"
            // give null.
            int? value = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) ? number : (int?)null;
            // Text that is no number is cleared first, so the value is taken from what the field shows
            if (value == null && !string.IsNullOrEmpty(text))
            {
                // Setting null re-enters this method with null text, which then sets Value to
                // null. So typing "abc" ends with an empty field and a null Value.
                TypedValue = null;
                return;
            }
            if (value != Value)
                Value = value;
        }

        protected override void OnValueChanged(int? value)
        {
            // Rewrites the text only when it does not already parse to the new value. Typed "007"
            // stays as typed when Value becomes 7, and a null value clears the text.
            if (!int.TryParse(TypedValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number) || number != value)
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
