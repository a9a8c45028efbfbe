/*
 * Form entry for a duration held in Value as whole minutes and edited as text in h:mm form. Text
 * and Value update each other only when they disagree, so the two change handlers stop after one
 * round. Text that does not parse leaves Value as it was.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    public class TimeDurationFormEntry : FormEntry<int>
    {
        /// <summary>
        /// Starts as "0:00", the formatted form of a zero Value.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TimeDurationFormEntry), "0:00", BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TimeDurationFormEntry)bindable).TextChanged((string)newValue));

        public TimeDurationFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        // A negative value is a time not entered yet
        static string Format(int minutes) => minutes < 0 ? "" : $"{minutes / 60}:{minutes % 60:00}";

        /// <summary>
        /// Accepts "h" as whole hours or "h:mm" with minutes below 60, digits only inside each
        /// part; "2:15" gives 135, "3" gives 180, while "1:75", "-1" and "2 : 15" give null.
        /// </summary>
        static int? Parse(string text)
        {
            var parts = (text ?? "").Trim().Split(':');
            if (parts.Length == 1 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int hours))
                return hours * 60;
            if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out hours)
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int minutes) && minutes < 60)
                return hours * 60 + minutes;
            return null;
        }

        void TextChanged(string text)
        {
            var minutes = Parse(text);
            // Unparseable text, such as a half-typed value, keeps the last valid Value.
            if (minutes.HasValue && minutes != Value)
                Value = minutes.Value;
        }

        protected override void OnValueChanged(int value)
        {
            // Rewrites Text only when it does not already mean this value, so "02:15" typed for
            // 135 stays as typed; a negative value formats as empty text.
            if (Parse(Text) != value)
                Text = Format(value);
            base.OnValueChanged(value);
        }

        protected override Cell CreateCell()
        {
            var cell = new EntryCell { Keyboard = Keyboard.Numeric };
            cell.SetBinding(EntryCell.LabelProperty, nameof(Label));
            cell.SetBinding(EntryCell.TextProperty, nameof(Text), BindingMode.TwoWay);
            return cell;
        }
    }
}
