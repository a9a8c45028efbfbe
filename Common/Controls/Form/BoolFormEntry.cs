/*
 * Form entry for a yes/no value. Tapping the row flips Value when the entry is enabled. The cell
 * is a plain switch cell, or a label, the detail text and a switch when Detail is set.
 */
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class BoolFormEntry : FormEntry<bool>
    {
        public BoolFormEntry()
        {
        }

        public BoolFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        protected override Cell CreateCell()
        {
            // A switch cell has no detail text
            if (!string.IsNullOrEmpty(Detail))
            {
                var detail = new Label();
                detail.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(Detail));
                var toggle = new Switch();
                toggle.SetBinding(Switch.IsToggledProperty, nameof(Value), BindingMode.TwoWay);
                // LabeledCell returns a StackLayout holding the label and the detail text, and the
                // next line relies on that cast to append the switch below them.
                var detailCell = LabeledCell(detail);
                ((StackLayout)detailCell.View).Children.Add(toggle);
                return detailCell;
            }
            var cell = new SwitchCell();
            cell.SetBinding(SwitchCell.TextProperty, nameof(Label));
            // Two-way, so flipping the switch writes Value, which in turn writes the bound view
            // model property.
            cell.SetBinding(SwitchCell.OnProperty, nameof(Value), BindingMode.TwoWay);
            return cell;
        }

        protected override void OnTapped()
        {
            if (!IsEnabled)
                return;
            // The switch follows through its binding; base then runs Clicked, checking IsEnabled
            // again.
            Value = !Value;
            base.OnTapped();
        }
    }
}
