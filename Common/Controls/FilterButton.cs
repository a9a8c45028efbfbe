/*
 * Tappable view showing bold main text above a sub text, bound to its own FilterText and
 * FilterSubText, and running TapCommand when tapped. All bindings use the view itself as source,
 * so its BindingContext does not affect them.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class FilterButton : ContentView
    {
        public static readonly BindableProperty FilterTextProperty = BindableProperty.Create(nameof(FilterText), typeof(string), typeof(FilterButton), null);
        public static readonly BindableProperty FilterSubTextProperty = BindableProperty.Create(nameof(FilterSubText), typeof(string), typeof(FilterButton), null);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(FilterButton), null);

        public FilterButton()
        {
            var text = new Label { FontAttributes = FontAttributes.Bold };
            // Bound with this view as source, so a later change to FilterText updates the label at
            // once.
            text.SetBinding(Label.TextProperty, new Binding(nameof(FilterText), source: this));
            var subText = new Label();
            subText.SetBinding(Label.TextProperty, new Binding(nameof(FilterSubText), source: this));

            var tap = new TapGestureRecognizer();
            // Binding the command rather than copying it lets TapCommand be set or replaced after
            // construction; while it is null, a tap runs nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
            GestureRecognizers.Add(tap);

            // Spacing 0 keeps the sub text directly under the main text.
            Content = new StackLayout { Spacing = 0, Children = { text, subText } };
        }

        public string FilterText
        {
            get => (string)GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        public string FilterSubText
        {
            get => (string)GetValue(FilterSubTextProperty);
            set => SetValue(FilterSubTextProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
    }
}
