/*
 * Describes a segmented control through bindable properties. These are a list of
 * SegmentedControlOption children, the ID of the selected option, a tint color and two layout
 * flags. Selection is held as an option ID string, not an index. Any change to SelectedOptionID
 * raises ValueChanged, whichever side made it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Controls
{
    public class SegmentedControl : View
    {
        /// <summary>
        /// Two-way, so a selection made in the control writes back to a bound view model. The
        /// change callback raises ValueChanged with the control as sender. Setting the same ID
        /// again raises nothing, because the bindable property skips equal values.
        /// </summary>
        public static readonly BindableProperty SelectedOptionIDProperty = BindableProperty.Create(nameof(SelectedOptionID), typeof(string), typeof(SegmentedControl), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).ValueChanged?.Invoke(bindable, EventArgs.Empty));
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);
        public static readonly BindableProperty IsDeselectableProperty = BindableProperty.Create(nameof(IsDeselectable), typeof(bool), typeof(SegmentedControl), false);
        public static readonly BindableProperty ApportionsSegmentWidthsByContentProperty = BindableProperty.Create(nameof(ApportionsSegmentWidthsByContent), typeof(bool), typeof(SegmentedControl), false);
        /// <summary>
        /// The default creator gives each control its own list. Adding options to that list raises
        /// no property change; only replacing Children does.
        /// </summary>
        public static readonly BindableProperty ChildrenProperty = BindableProperty.Create(nameof(Children), typeof(List<SegmentedControlOption>), typeof(SegmentedControl), null,
            defaultValueCreator: bindable => new List<SegmentedControlOption>());

        public event EventHandler ValueChanged;

        public List<SegmentedControlOption> Children
        {
            get => (List<SegmentedControlOption>)GetValue(ChildrenProperty);
            set => SetValue(ChildrenProperty, value);
        }

        public string SelectedOptionID
        {
            get => (string)GetValue(SelectedOptionIDProperty);
            set => SetValue(SelectedOptionIDProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public bool IsDeselectable
        {
            get => (bool)GetValue(IsDeselectableProperty);
            set => SetValue(IsDeselectableProperty, value);
        }

        public bool ApportionsSegmentWidthsByContent
        {
            get => (bool)GetValue(ApportionsSegmentWidthsByContentProperty);
            set => SetValue(ApportionsSegmentWidthsByContentProperty, value);
        }
    }
}
