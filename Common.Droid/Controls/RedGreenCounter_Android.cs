/*
 * Places two Counter_Android views side by side as equal-weight halves of a row: red with a
 * thumbs-down icon on the left, green with a thumbs-up icon on the right. Each add or subtract
 * callback builds a new RedGreenCounterValue from the current one with a single count changed by
 * one. It then assigns that value so both labels refresh, and raises ValueChanged.
 */
using System;
using Android.Content;
using Android.Widget;
using Common.Models;

namespace Common.Droid.Controls
{
    public sealed class RedGreenCounter_Android : LinearLayout
    {
        public delegate void ValueChangedEventHandler(object sender, EventArgs e);
        public event ValueChangedEventHandler ValueChanged;

        private Counter_Android RedCounter;
        private Counter_Android GreenCounter;

        private RedGreenCounterValue _CounterValue;
        public RedGreenCounterValue CounterValue
        {
            get
            {
                // A missing value reads as zero counts, so the click handlers always have
                // something to build on.
                return _CounterValue ?? new RedGreenCounterValue(0, 0);
            }
            set
            {
                _CounterValue = value;
                // Setting null shows "0" on both counters. Assigning here does not raise
                // ValueChanged; only clicks do.
                RedCounter.ValueTextView.Text = value?.RedCountValue.ToString() ?? "0";
                GreenCounter.ValueTextView.Text = value?.GreenCountValue.ToString() ?? "0";
            }
        }

        public RedGreenCounter_Android(Context context) : base(context)
        {
            GreenCounter = new Counter_Android(context, new Android.Graphics.Color(36, 159, 92), Resource.Drawable.thumbs_up_white);
            RedCounter = new Counter_Android(context, new Android.Graphics.Color(232, 51, 56), Resource.Drawable.thumbs_down_white);

            AddView(RedCounter, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) { Weight = 1 });
            AddView(GreenCounter, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) { Weight = 1 });

            SetupTouchEvent();
        }

        private void SetupTouchEvent()
        {
            GreenCounter.OnAddButtonClick = () =>
            {
                // The other count is carried over unchanged. For example, red 2 and green 5 become
                // red 2 and green 6.
                UpdateCounterValue(new RedGreenCounterValue(CounterValue.RedCountValue, CounterValue.GreenCountValue+1));
            };
            GreenCounter.OnSubtractButtonClick = () =>
            {
                UpdateCounterValue(new RedGreenCounterValue(CounterValue.RedCountValue, CounterValue.GreenCountValue-1));
            };

            RedCounter.OnAddButtonClick = () =>
            {
                UpdateCounterValue(new RedGreenCounterValue(CounterValue.RedCountValue+1, CounterValue.GreenCountValue));
            };
            RedCounter.OnSubtractButtonClick = () =>
            {
                UpdateCounterValue(new RedGreenCounterValue(CounterValue.RedCountValue-1, CounterValue.GreenCountValue));
            };
        }

        private void UpdateCounterValue(RedGreenCounterValue newValue)
        {
            CounterValue = newValue;
            // ValueChanged fires after the labels update, so handlers that read CounterValue see
            // the new counts.
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
