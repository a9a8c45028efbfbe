/*
 * Edits free text in an EntryCell whose Text is two-way bound to the string Value.
 */
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class TextFormEntry : FormEntry<string>
    {
        public TextFormEntry()
        {
        }

        public TextFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        /// <summary>
        /// When true, the cell gets no label and shows Label as its placeholder instead of
        /// Placeholder.
        /// </summary>
        public bool IsTitle { get; set; }

        /// <summary>
        /// Copied into the cell when CreateCell runs rather than bound to it.
        /// </summary>
        public Keyboard Keyboard { get; set; } = Keyboard.Default;

        protected override Cell CreateCell()
        {
            var cell = new EntryCell { Keyboard = Keyboard };
            if (!IsTitle)
                cell.SetBinding(EntryCell.LabelProperty, nameof(Label));
            cell.SetBinding(EntryCell.PlaceholderProperty, IsTitle ? nameof(Label) : nameof(Placeholder));
            cell.SetBinding(EntryCell.TextProperty, nameof(Value), BindingMode.TwoWay);
            return cell;
        }
    }
}
