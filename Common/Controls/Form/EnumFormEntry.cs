/*
 * Form entry that edits an int view model property through a picker of an enum's translated names.
 * Value holds the enum's numeric value, and a converter maps it to and from the picker index
 * within the list of distinct enum values.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Common.Utilities;

namespace Common.Controls.Form
{
    public class EnumFormEntry : FormEntry<int>
    {
        readonly Array values;

        public EnumFormEntry(object viewModel, string valuePropertyName, Type enumType)
        {
            // Distinct drops members that share a number, so each number appears once and picker
            // indexes line up with this array.
            values = Enum.GetValues(enumType).Cast<object>().Distinct().ToArray();
            BindingContext = viewModel;
            SetBinding(ValueProperty, new Binding(valuePropertyName, BindingMode.TwoWay));
        }

        protected override Cell CreateCell()
        {
            var picker = new Picker { ItemsSource = values.Cast<object>().Select(x => L.T(x.ToString())).ToList() };
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(Value), BindingMode.TwoWay, new IndexConverter(values)));
            return LabeledCell(picker);
        }

        class IndexConverter : IValueConverter
        {
            readonly Array values;

            public IndexConverter(Array values) => this.values = values;

            /// <summary>
            /// A Value matching no member gives -1, which leaves the picker with no selection.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                Array.FindIndex(values.Cast<object>().ToArray(), x => System.Convert.ToInt32(x) == (int)value);

            /// <summary>
            /// Maps an index back to that member's number, so picking index 2 writes values[2]; a
            /// cleared selection (-1) writes 0.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                (int)value < 0 ? 0 : System.Convert.ToInt32(values.GetValue((int)value));
        }
    }
}
