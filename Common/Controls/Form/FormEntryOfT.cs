/*
 * Typed layer of form entries: Value is a bindable property of type T, two-way by default. A
 * change of Value calls OnValueChanged, which subclasses extend to sync their own display
 * properties and which raises ValueChanged.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public abstract class FormEntry<T> : FormEntry
    {
        /// <summary>
        /// Starts at default(T); the callback runs only when a new value differs from the stored
        /// one.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(T), typeof(FormEntry<T>), default(T), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((FormEntry<T>)bindable).OnValueChanged((T)newValue));

        protected FormEntry()
        {
        }

        protected FormEntry(object viewModel, string valuePropertyName, string visiblePropertyName = null, string enabledPropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName, enabledPropertyName)
        {
        }

        public event EventHandler<T> ValueChanged;

        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override BindableProperty ValueBindingProperty => ValueProperty;

        /// <summary>
        /// Overrides call base last so that ValueChanged sees their synced state.
        /// </summary>
        protected virtual void OnValueChanged(T value)
        {
            ValueChanged?.Invoke(this, value);
        }
    }
}
