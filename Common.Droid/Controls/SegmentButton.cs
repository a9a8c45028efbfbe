/*
 * Draws one option of a SegmentedControl as a radio button inside a RadioGroup. It shows either an
 * icon with no text or the option's text, and picks a background drawable by its position: only
 * child, first, last or middle. GetSegmentViewWeight sets its layout weight, giving equal shares
 * unless the control sizes widths by content. Toggle lets a deselectable control clear the
 * selection when the checked segment is tapped. OnMeasure pads icon-only segments so the icon sits
 * in the middle.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Common.Controls;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using Common.DependencyServices;
using Resource = Common.Droid.Resource;
using Xamarin.Forms;

namespace Common.Droid.Controls
{
    public sealed class SegmentButton : Android.Widget.RadioButton
    {
        private readonly SegmentedControl segmentedControl;
        private readonly SegmentedControlOption segmentedControlOption;

        public SegmentButton(SegmentedControl control, SegmentedControlOption option, Context context) : base(context)
        {
            segmentedControl = control;
            segmentedControlOption = option;

            // A width of 0 plus a weight lets the RadioGroup split the row among segments in
            // proportion to their weights.
            LayoutParameters = new RadioGroup.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, GetSegmentViewWeight(segmentedControl, segmentedControlOption));
            Gravity = GravityFlags.Center;

            //Removes default android square selection
            this.SetButtonDrawable(Android.Resource.Color.Transparent);

            // setup icons
            if (!string.IsNullOrEmpty(segmentedControlOption.Icon))
            {
                var iconResource = ResourceManager.GetDrawableByName(segmentedControlOption.Icon);
                var icon = ContextCompat.GetDrawable(Context, iconResource);

                // Drawables set through SetCompoundDrawables need explicit bounds; using the
                // intrinsic size keeps the icon unscaled.
                icon.SetBounds(0, 0, icon.IntrinsicWidth, icon.IntrinsicHeight);
                SetCompoundDrawables(icon, null, null, null);

                Text = null;
            }
            else
            {
                Text = segmentedControlOption.Text;
            }

            var isFirst = segmentedControl.Children
                .FirstOrDefault() == option;

            var isLast = segmentedControl.Children
                .LastOrDefault() == option;

            var isOnlyChild = segmentedControl.Children.Count() == 1;

            // This is tested before first and last, because a single option is both the first and
            // the last child.
            if (isOnlyChild)
            {
                SetBackgroundResource(Resource.Drawable.segmented_control_onlychild_background);
            } 
            else if (isFirst)
            {
                SetBackgroundResource(Resource.Drawable.segmented_control_first_background);
            }
            else if (isLast)
            {
                SetBackgroundResource(Resource.Drawable.segmented_control_last_background);
            } 
            else
            {
                SetBackgroundResource(Resource.Drawable.segmented_control_background);
            } 
        }

        #region Configuration

        public override void Toggle()
        {
            // A control that is not deselectable keeps standard radio behaviour: tapping a button
            // that is already checked leaves it checked.
            if (!segmentedControl.IsDeselectable)
            {
                base.Toggle();
            }
            else
            {
                // In deselectable mode, tapping the checked segment clears the whole group, which
                // then reports no checked id (-1).
                if (Checked)
                {
                    (Parent as RadioGroup)?.ClearCheck();
                }
                else
                {
                    Checked = true;
                }
            }
        }

        #endregion Configuration

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int measuredWidth = MeasureSpec.GetSize(widthMeasureSpec);
            var drawable = GetCompoundDrawables().FirstOrDefault();

            // Only icon-only segments get padding. The left padding is half the leftover width;
            // for example, a 300 px segment with a 48 px icon gets 126 px.
            if(string.IsNullOrWhiteSpace(Text) && drawable != null)
            {
                int textPadding = ((measuredWidth - drawable.IntrinsicWidth) / 2);
                SetPadding(textPadding, 0, 0, 0);
            }
        }

        public static float GetSegmentViewWeight(SegmentedControl segmentedControl, SegmentedControlOption segmentOption)
        {
            if (!segmentedControl.ApportionsSegmentWidthsByContent)
            {
                return 1.0f;
            }

            // Icons will get the same equal sizing parameter that everyone else is getting
            if (!string.IsNullOrWhiteSpace(segmentOption.Icon))
            {
                return 1.0f;
            }

            // Text is measured at the Small named size for a Label, not at the button's own text
            // size.
            var textSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            var deviceSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions();

            var segmentText = string.Join("", segmentedControl.Children.Select(x => x.Text));
            var currentWidth = DependencyServiceFactory.AppUtils.MeasureTextSize(segmentText, textSize).Width;
            var thisWidth = DependencyServiceFactory.AppUtils.MeasureTextSize(segmentOption.Text, textSize).Width;

            // The spare device width is split evenly, and each segment adds its own text width.
            // Example: width 400, combined text 100 and 4 segments give 75 each. A segment with
            // 40-wide text then wants 115, a weight of 0.2875.
            var segmentWidth = (deviceSize.Width - currentWidth) / segmentedControl.Children.Count;
            var segmentDesiredWidth = thisWidth + segmentWidth;

            var segmentViewWeight = (float)(segmentDesiredWidth / deviceSize.Width);
            return segmentViewWeight;
        }
    }
}
