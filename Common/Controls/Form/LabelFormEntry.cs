/*
 * Shows a read-only row: the entry's Label as the TextCell's text and its string Value as the
 * detail line beneath it.
 */
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class LabelFormEntry : FormEntry<string>
    {
        public LabelFormEntry()
        {
        }

        public LabelFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        protected override Cell CreateCell()
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, nameof(Label));
            cell.SetBinding(TextCell.DetailProperty, nameof(Value));
            return cell;
        }
    }
}
