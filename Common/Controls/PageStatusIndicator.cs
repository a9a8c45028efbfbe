using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// Shows a status panel: a vertical stack of an activity indicator, a bold title, a detail line
    /// and a button, centered vertically with 20 units of padding on every side. Every child is
    /// bound to this control's own properties with source set to this, so the children follow the
    /// control and not its binding context. Each part appears only when its flag is set.
    /// ShowActivityIndicator shows and runs the spinner. ShowText shows the title and detail
    /// together. ButtonVisible shows the button, whose text and command come from ButtonTitle and
    /// ButtonCommand.
    /// </summary>
    public class PageStatusIndicator : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PageStatusIndicator), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(PageStatusIndicator), null);
        /// <summary>
        /// Every visibility flag defaults to false, so a new indicator shows nothing until one is
        /// set.
        /// </summary>
        public static readonly BindableProperty ShowTextProperty = BindableProperty.Create(nameof(ShowText), typeof(bool), typeof(PageStatusIndicator), false);
        public static readonly BindableProperty ShowActivityIndicatorProperty = BindableProperty.Create(nameof(ShowActivityIndicator), typeof(bool), typeof(PageStatusIndicator), false);
        public static readonly BindableProperty ButtonTitleProperty = BindableProperty.Create(nameof(ButtonTitle), typeof(string), typeof(PageStatusIndicator), null);
        public static readonly BindableProperty ButtonVisibleProperty = BindableProperty.Create(nameof(ButtonVisible), typeof(bool), typeof(PageStatusIndicator), false);
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(PageStatusIndicator), null);

        public PageStatusIndicator()
        {
            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(ShowActivityIndicator), source: this));
            // Hiding the spinner also stops it, since both bindings use the same flag.
            activityIndicator.SetBinding(IsVisibleProperty, new Binding(nameof(ShowActivityIndicator), source: this));

            var title = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            // The title and detail share ShowText, so they cannot be shown separately.
            title.SetBinding(IsVisibleProperty, new Binding(nameof(ShowText), source: this));

            var detail = new Label { HorizontalTextAlignment = TextAlignment.Center };
            detail.SetBinding(Label.TextProperty, new Binding(nameof(Detail), source: this));
            detail.SetBinding(IsVisibleProperty, new Binding(nameof(ShowText), source: this));

            var button = new Button();
            button.SetBinding(Button.TextProperty, new Binding(nameof(ButtonTitle), source: this));
            // With Command bound, the button's enabled state follows the command's CanExecute.
            button.SetBinding(Button.CommandProperty, new Binding(nameof(ButtonCommand), source: this));
            button.SetBinding(IsVisibleProperty, new Binding(nameof(ButtonVisible), source: this));

            // Children stack top to bottom in this order: spinner, title, detail, button.
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                Children = { activityIndicator, title, detail, button }
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        public bool ShowActivityIndicator
        {
            get => (bool)GetValue(ShowActivityIndicatorProperty);
            set => SetValue(ShowActivityIndicatorProperty, value);
        }

        public string ButtonTitle
        {
            get => (string)GetValue(ButtonTitleProperty);
            set => SetValue(ButtonTitleProperty, value);
        }

        public bool ButtonVisible
        {
            get => (bool)GetValue(ButtonVisibleProperty);
            set => SetValue(ButtonVisibleProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }
    }
}
