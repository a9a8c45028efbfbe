/*
 * Base for form rows: a bindable object holding a row's label, detail, placeholder, required flag,
 * visibility and enabled state, and building its list cell lazily. A constructor can bind the
 * subclass's value property two-way, and visibility and enabled state one-way, to named properties
 * of a view model that becomes the binding context. The cell comes from the subclass. It is built
 * once, given this entry as its context so its bindings read these properties, enabled from
 * IsEnabled, and sends taps to OnTapped.
 */
using System;
using Xamarin.Forms;
using Common.Utilities;

namespace Common.Controls.Form
{
    public abstract class FormEntry : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(FormEntry), null);
        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(FormEntry), Color.Default);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(FormEntry), null);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FormEntry), null);
        public static readonly BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(FormEntry), false);
        public static readonly BindableProperty VisibleProperty = BindableProperty.Create(nameof(Visible), typeof(bool), typeof(FormEntry), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(FormEntry), true);

        /// <summary>
        /// Cache behind Cell; null until the first read.
        /// </summary>
        Cell cell;

        protected FormEntry()
        {
        }

        /// <summary>
        /// Each null or empty name skips its binding. The abstract ValueBindingProperty is read
        /// during construction; FormEntry&lt;T&gt; answers with its static ValueProperty, which
        /// needs no instance state.
        /// </summary>
        protected FormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null, string enabledPropertyName = null)
        {
            // The view model is this entry's own context, while the cell later gets this entry as
            // its context, so both layers of binding resolve.
            BindingContext = viewModel;
            if (!string.IsNullOrEmpty(valuePropertyName))
                SetBinding(ValueBindingProperty, new Binding(valuePropertyName, BindingMode.TwoWay));
            if (!string.IsNullOrEmpty(visiblePropertyName))
                SetBinding(VisibleProperty, new Binding(visiblePropertyName));
            if (!string.IsNullOrEmpty(enabledPropertyName))
                SetBinding(IsEnabledProperty, new Binding(enabledPropertyName));
        }

        /// <summary>
        /// UID and DataObject are only stored here, for callers to identify and attach data to an
        /// entry.
        /// </summary>
        public string UID { get; set; }

        public object DataObject { get; set; }

        /// <summary>
        /// Run by the default OnTapped, and only while the entry is enabled.
        /// </summary>
        public Action Clicked { get; set; }

        public bool ShowOptionalText { get; set; }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Color LabelColor
        {
            get => (Color)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsRequired
        {
            get => (bool)GetValue(IsRequiredProperty);
            set => SetValue(IsRequiredProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Required takes precedence over Optional; null when neither applies.
        /// </summary>
        public string RequiredText => IsRequired ? L.T("Required") : ShowOptionalText ? L.T("Optional") : null;

        public Cell Cell
        {
            get
            {
                // Built once; later reads return the same cell, so values that CreateCell reads
                // only at creation, such as Detail in BoolFormEntry, do not rebuild it.
                if (cell == null)
                {
                    cell = CreateCell();
                    // Set after CreateCell, so every path-only binding inside the cell resolves
                    // against this entry.
                    cell.BindingContext = this;
                    cell.SetBinding(Cell.IsEnabledProperty, nameof(IsEnabled));
                    cell.Tapped += (sender, e) => OnTapped();
                }
                return cell;
            }
        }

        protected abstract BindableProperty ValueBindingProperty { get; }

        protected abstract Cell CreateCell();

        /// <summary>
        /// Overrides call base to keep Clicked running.
        /// </summary>
        protected virtual void OnTapped()
        {
            if (IsEnabled)
                Clicked?.Invoke();
        }

        /// <summary>
        /// Stacks a label bound to Label and LabelColor above the given view; the bindings resolve
        /// once the cell's context is this entry. Callers may add children to the returned
        /// StackLayout.
        /// </summary>
        protected static ViewCell LabeledCell(View editor)
        {
            var label = new Label();
            label.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(Label));
            label.SetBinding(Xamarin.Forms.Label.TextColorProperty, nameof(LabelColor));
            return new ViewCell { View = new StackLayout { Children = { label, editor } } };
        }
    }
}
