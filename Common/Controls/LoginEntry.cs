/*
 * Builds a one-line login input: a text field, a ">" button and an activity indicator side by side
 * in a horizontal row. Text and Placeholder are bound into the field with this control as source.
 * ButtonClicked is raised by a button press or by the field's Completed event, but only while the
 * control and button are enabled, the button is visible and no load is running. While IsLoading is
 * true the button is hidden and the indicator spins in its place.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    public class LoginEntry : ContentView
    {
        public const double SidePadding = 15;

        /// <summary>
        /// Two-way by default, so typing in the field updates a bound view model.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LoginEntry), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(LoginEntry), null);
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(LoginEntry), false);
        public static readonly BindableProperty IsButtonEnabledProperty = BindableProperty.Create(nameof(IsButtonEnabled), typeof(bool), typeof(LoginEntry), true);
        public static readonly BindableProperty IsButtonVisibleProperty = BindableProperty.Create(nameof(IsButtonVisible), typeof(bool), typeof(LoginEntry), true);

        readonly TextField entry;
        readonly Button button;

        public LoginEntry()
        {
            entry = new TextField { HorizontalOptions = LayoutOptions.FillAndExpand };
            // A two-way binding with this control as source, so typed text lands in Text and from
            // there in any outer binding.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            // Pressing return in the field counts as a button press and goes through the same
            // checks.
            entry.Completed += (sender, e) => OnButtonClicked();

            button = new Button { Text = ">" };
            // The button's enabled state follows IsButtonEnabled through this binding.
            button.SetBinding(IsEnabledProperty, new Binding(nameof(IsButtonEnabled), source: this));
            button.Clicked += (sender, e) => OnButtonClicked();

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsLoading), source: this));
            // The indicator both runs and is visible only while IsLoading is true.
            activityIndicator.SetBinding(IsVisibleProperty, new Binding(nameof(IsLoading), source: this));

            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, button, activityIndicator } };
            // Default values raise no property change, so the initial button visibility is applied
            // here.
            UpdateButtonVisibility();
        }

        public event EventHandler ButtonClicked;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public bool IsButtonEnabled
        {
            get => (bool)GetValue(IsButtonEnabledProperty);
            set => SetValue(IsButtonEnabledProperty, value);
        }

        public bool IsButtonVisible
        {
            get => (bool)GetValue(IsButtonVisibleProperty);
            set => SetValue(IsButtonVisibleProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Button visibility depends on two properties, so it is recomputed in code here rather
            // than bound.
            if (propertyName == nameof(IsLoading) || propertyName == nameof(IsButtonVisible))
                UpdateButtonVisibility();
        }

        void UpdateButtonVisibility()
        {
            // button is null until the constructor assigns it, so property changes raised before
            // then are skipped. The constructor's own call then sets the state.
            if (button != null)
                button.IsVisible = IsButtonVisible && !IsLoading;
        }

        void OnButtonClicked()
        {
            // All four conditions must hold. For example, pressing return while IsLoading is true
            // raises nothing, so a second press during a load is ignored.
            if (IsEnabled && IsButtonEnabled && IsButtonVisible && !IsLoading)
                ButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        // The rounded text field; the platform's login entry renderer leaves room at its end for the button.
        public class TextField : Entry
        {
        }
    }
}
