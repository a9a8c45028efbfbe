/*
 * Form entry shown as a text row: its text is the string Value, coloured by TextColor. A tap runs
 * the inherited Clicked action when the entry is enabled.
 */
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    public class ButtonFormEntry : FormEntry<string>
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ButtonFormEntry), Color.Default);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        protected override Cell CreateCell()
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, nameof(Value));
            cell.SetBinding(TextCell.TextColorProperty, nameof(TextColor));
            return cell;
        }
    }
}
