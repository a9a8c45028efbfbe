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
            var cell = new SwitchCell();
            cell.SetBinding(SwitchCell.TextProperty, nameof(Label));
            cell.SetBinding(SwitchCell.OnProperty, nameof(Value), BindingMode.TwoWay);
            return cell;
        }

        protected override void OnTapped()
        {
            if (!IsEnabled)
                return;
            Value = !Value;
            base.OnTapped();
        }
    }
}
