/*
 * Tappable view showing one label whose formatted text comes from FormattedText, and running
 * TapCommand when tapped.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class FloatingButton : ContentView
    {
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(FloatingButton), null);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(FloatingButton), null);

        public FloatingButton()
        {
            var label = new Label();
            // Uses this view as binding source, so the label follows FormattedText whatever
            // BindingContext is set.
            label.SetBinding(Label.FormattedTextProperty, new Binding(nameof(FormattedText), source: this));

            var tap = new TapGestureRecognizer();
            // Bound rather than copied, so TapCommand may be assigned after construction; while it
            // is null, taps do nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
            GestureRecognizers.Add(tap);

            Content = label;
        }

        public FormattedString FormattedText
        {
            get => (FormattedString)GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
    }
}
