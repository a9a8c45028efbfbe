/*
 * Edits a TimeSpan with a TimePicker whose Time is two-way bound to Value, placed in a cell by the
 * base class's LabeledCell. Only the view-model constructor exists.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class TimeFormEntry : FormEntry<TimeSpan>
    {
        public TimeFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        protected override Cell CreateCell()
        {
            var picker = new TimePicker();
            picker.SetBinding(TimePicker.TimeProperty, nameof(Value), BindingMode.TwoWay);
            return LabeledCell(picker);
        }
    }
}
