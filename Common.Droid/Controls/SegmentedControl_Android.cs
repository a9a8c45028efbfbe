/*
 * Presents a SegmentedControl as a horizontal RadioGroup holding one SegmentButton per option, and
 * keeps the checked button and the control's SelectedOptionID in step. SetupChildren rebuilds the
 * buttons and a parallel list of option IDs in child order, and both CheckedChange and
 * SetSelection look them up by position. A user tap writes the chosen ID back to the control and
 * reconfigures every button. A ValueChanged from the control calls SetSelection to check the
 * matching button.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Common.Controls;
using System;
using System.Collections.Generic;
using Common.Utilities;
using Xamarin.Forms.Platform.Android;

namespace Common.Droid.Controls
{
    public partial class SegmentedControl_Android : RadioGroup
    {
        private readonly SegmentedControl SegmentedControl;
        /// <summary>
        /// The buttons are held in the same order as the group's children and SegmentOptions, so
        /// index i means the same option in all three.
        /// </summary>
        public List<SegmentButton> RadioButtonList;

        // Used instead of Defined int.MinValue since the Forms thinks they're invalid colors
        private Android.Graphics.Color TintColor => SegmentedControl?.TintColor.ToAndroid() ?? CalbedexUtil.CalbedexGreenColor.ToAndroid();
        
        /// <summary>
        /// Any -1 component falls back to white instead of converting the colour.
        /// </summary>
        private Android.Graphics.Color BackgroundColor => (SegmentedControl?.BackgroundColor.R == -1 || SegmentedControl?.BackgroundColor.G == -1 || SegmentedControl?.BackgroundColor.B == -1) ? Android.Graphics.Color.White : SegmentedControl.BackgroundColor.ToAndroid();
        private List<string> SegmentOptions = new List<string>();

        public SegmentedControl_Android(Context context, SegmentedControl segmentedControl) : base(context)
        {
            this.SegmentedControl = segmentedControl;
            Init();
        }

        private void Init()
        {
            CheckedChange += OnCheckedChange;

            // Keeps the control's selection and the radio group in step whenever the control
            // reports a change.
            SegmentedControl.ValueChanged += SegmentedControlOnValueChanged;
            
            SetupChildren();
        }

        private void SegmentedControlOnValueChanged(object sender, EventArgs eventArgs)
        {
            var segmentedControl = sender as SegmentedControl;
            // The sender is cast to SegmentedControl, and its selected ID is applied to the
            // buttons.
            SetSelection(segmentedControl.SelectedOptionID);
        }

        private void OnCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            var group = (RadioGroup) sender;
            // A value of -1 means nothing is checked, as after ClearCheck from a deselectable
            // segment. In that case SelectedOptionID is left untouched.
            if (group.CheckedRadioButtonId != -1)
            {
                var checkedRadioButton = group.FindViewById(group.CheckedRadioButtonId) as SegmentButton;

                // The child index maps to the option ID because SetupChildren added buttons and
                // IDs in the same order.
                int index = group.IndexOfChild(checkedRadioButton);
                SegmentedControl.SelectedOptionID = (checkedRadioButton.Checked) ? SegmentOptions[index] : null;
                ConfigureAllRadioButtons();
            }
        }

        private void SetupChildren()
        {
            Orientation = Android.Widget.Orientation.Horizontal;
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            RadioButtonList = new List<SegmentButton>();
            SegmentOptions = new List<string>();

            // Old buttons are removed and both lists recreated, so indices line up again after a
            // rebuild.
            RemoveAllViews();

            for (int i = 0; i < SegmentedControl.Children.Count; i++)
            {
                var childSegmentedControlOption = SegmentedControl.Children[i];
                var segmentButton = new SegmentButton(SegmentedControl, childSegmentedControlOption, Context);

                AddView(segmentButton);
                RadioButtonList.Add(segmentButton);
                SegmentOptions.Add(childSegmentedControlOption.ID);
            }

            ConfigureAllRadioButtons();
            // Applies the control's current selection to the freshly built buttons.
            SetSelection(SegmentedControl.SelectedOptionID);
        }

        public void UpdateChildren()
        {
            SetupChildren();
        }

        /// <summary>
        /// Only checks the first match. Doesn't allow for duplicates within group
        /// </summary>
        /// <param name="selectedOptionId"></param>
        public void SetSelection(string selectedOptionId)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var button = (SegmentButton)GetChildAt(i);
                var tag = SegmentOptions[i];

                // Matching ignores case. If no ID matches, the current check stays as it is. A
                // null ID matches an option whose ID is null.
                var isEqual = string.Equals(selectedOptionId, tag, StringComparison.InvariantCultureIgnoreCase);
                if(isEqual)
                {
                    // Checking a button makes the RadioGroup uncheck the others and raise
                    // CheckedChange, which writes the ID back to the control.
                    button.Checked = true;
                    break;
                }
            }
        }

        #region Configuration
        private void ConfigureAllRadioButtons()
        {
            for (int i = 0; i < RadioButtonList.Count; i++)
            {
                var radioButton = RadioButtonList[i];
                // Each button is configured with its index in the list, which matches its index in
                // the group.
                ConfigureRadioButton(i, radioButton);
            }
        }
        #endregion Configuration
    }
}
