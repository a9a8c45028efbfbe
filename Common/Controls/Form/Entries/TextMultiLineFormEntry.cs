/*
 * Form entry for multi-line text: an editor that grows as text changes, bound two-way to Value and
 * showing the entry's placeholder, under the entry's label.
 */
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    public class TextMultiLineFormEntry : FormEntry<string>
    {
        public TextMultiLineFormEntry()
        {
        }

        public TextMultiLineFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        /// <summary>
        /// Defaults to 3; this class only stores it.
        /// </summary>
        public int MinimumLines { get; set; } = 3;

        protected override Cell CreateCell()
        {
            // TextChanges auto-sizing lets the editor height follow its content.
            var editor = new ExtendedEditor { AutoSize = EditorAutoSizeOption.TextChanges };
            editor.SetBinding(Editor.TextProperty, nameof(Value), BindingMode.TwoWay);
            editor.SetBinding(Editor.PlaceholderProperty, nameof(Placeholder));
            return LabeledCell(editor);
        }
    }
}
