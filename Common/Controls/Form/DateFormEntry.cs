/*
 * Date field for a form that shows a DatePicker in a labeled cell and keeps it in step with the
 * nullable Value in both directions. A null Value leaves the picker on the last date it showed.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class DateFormEntry : FormEntry<DateTime?>
    {
        DatePicker picker;

        public DateFormEntry()
        {
        }

        public DateFormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
        }

        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);

        public DateTime MaximumDate { get; set; } = new DateTime(2100, 12, 31);

        protected override Cell CreateCell()
        {
            picker = new DatePicker { MinimumDate = MinimumDate, MaximumDate = MaximumDate, Date = Value ?? DateTime.Today };
            picker.DateSelected += (sender, e) => Value = e.NewDate;
            // DateSelected fires only when the date changes. If the user accepts the preset date
            // (Today for an empty Value), nothing is stored, so leaving the picker fills an empty
            // Value with the shown date.
            picker.Unfocused += (sender, e) => { if (!Value.HasValue) Value = picker.Date; };
            return LabeledCell(picker);
        }

        protected override void OnValueChanged(DateTime? value)
        {
            if (picker != null && value.HasValue)
                picker.Date = value.Value;
            base.OnValueChanged(value);
        }
    }
}
