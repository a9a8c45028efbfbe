/*
 * A content view with a bold title and, below it, a row of four buttons: primary, Peel, Info and
 * an image button. The title is replaced by a running spinner while ShowBusyTitle is true. Each
 * child binds to one of the drawer's own bindable properties, with the drawer itself as source. A
 * page therefore sets or binds those properties instead of reaching the children, and the drawer's
 * inherited BindingContext plays no part in these inner bindings. BottomPadding is turned into the
 * drawer's Padding whenever it changes.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Views
{
    public class Drawer : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Drawer), null);
        /// <summary>
        /// Drives three bindings at once: the title's visibility (negated), and the spinner's
        /// IsRunning and IsVisible. The default false shows the title and hides the spinner.
        /// </summary>
        public static readonly BindableProperty ShowBusyTitleProperty = BindableProperty.Create(nameof(ShowBusyTitle), typeof(bool), typeof(Drawer), false);
        public static readonly BindableProperty PrimaryButtonTitleProperty = BindableProperty.Create(nameof(PrimaryButtonTitle), typeof(string), typeof(Drawer), null);
        public static readonly BindableProperty PrimaryButtonCommandProperty = BindableProperty.Create(nameof(PrimaryButtonCommand), typeof(ICommand), typeof(Drawer), null);
        /// <summary>
        /// Defaults to true, so the primary button is usable until a page clears it. This differs
        /// from the asset button, whose flags both default to false.
        /// </summary>
        public static readonly BindableProperty PrimaryButtonEnabledProperty = BindableProperty.Create(nameof(PrimaryButtonEnabled), typeof(bool), typeof(Drawer), true);
        public static readonly BindableProperty PeelButtonCommandProperty = BindableProperty.Create(nameof(PeelButtonCommand), typeof(ICommand), typeof(Drawer), null);
        public static readonly BindableProperty InfoButtonCommandProperty = BindableProperty.Create(nameof(InfoButtonCommand), typeof(ICommand), typeof(Drawer), null);
        public static readonly BindableProperty AssetButtonCommandProperty = BindableProperty.Create(nameof(AssetButtonCommand), typeof(ICommand), typeof(Drawer), null);
        public static readonly BindableProperty AssetButtonImageProperty = BindableProperty.Create(nameof(AssetButtonImage), typeof(ImageSource), typeof(Drawer), null);
        /// <summary>
        /// The asset button starts hidden. It also needs AssetButtonEnabled set to true before taps
        /// run its command.
        /// </summary>
        public static readonly BindableProperty AssetButtonVisibleProperty = BindableProperty.Create(nameof(AssetButtonVisible), typeof(bool), typeof(Drawer), false);
        public static readonly BindableProperty AssetButtonEnabledProperty = BindableProperty.Create(nameof(AssetButtonEnabled), typeof(bool), typeof(Drawer), false);
        /// <summary>
        /// The callback replaces the whole Padding with a bottom-only Thickness. Setting 34 gives
        /// Padding 0,0,0,34, and any left, top or right padding set on the drawer is lost. The
        /// callback runs only when the value actually changes, so the default 0 leaves Padding as
        /// constructed.
        /// </summary>
        public static readonly BindableProperty BottomPaddingProperty = BindableProperty.Create(nameof(BottomPadding), typeof(double), typeof(Drawer), 0d,
            propertyChanged: (bindable, oldValue, newValue) => ((Drawer)bindable).Padding = new Thickness(0, 0, 0, (double)newValue));

        public Drawer()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold };
            // source: this ties each binding to the drawer's own property. A BindingContext handed
            // down from the page therefore cannot redirect these bindings.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            // NegateBooleanConverter hides the title whenever ShowBusyTitle is true, so the title
            // and the spinner are never visible together.
            title.SetBinding(IsVisibleProperty, new Binding(nameof(ShowBusyTitle), source: this, converter: new Converters.NegateBooleanConverter()));
            var busy = new ActivityIndicator();
            busy.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(ShowBusyTitle), source: this));
            // The spinner needs both bindings: IsRunning animates it and IsVisible removes its
            // space from the layout when not busy.
            busy.SetBinding(IsVisibleProperty, new Binding(nameof(ShowBusyTitle), source: this));

            var primary = new Button();
            primary.SetBinding(Button.TextProperty, new Binding(nameof(PrimaryButtonTitle), source: this));
            primary.SetBinding(Button.CommandProperty, new Binding(nameof(PrimaryButtonCommand), source: this));
            // Only enabled state is bound. The primary button is always visible, even with a null
            // title or command.
            primary.SetBinding(IsEnabledProperty, new Binding(nameof(PrimaryButtonEnabled), source: this));

            // The Peel and Info buttons have fixed localized texts and no visibility or enabled
            // bindings. They always show, and only their commands come from the drawer's
            // properties.
            var peel = new Button { Text = Utilities.L.T("Peel") };
            peel.SetBinding(Button.CommandProperty, new Binding(nameof(PeelButtonCommand), source: this));
            var info = new Button { Text = Utilities.L.T("Info") };
            info.SetBinding(Button.CommandProperty, new Binding(nameof(InfoButtonCommand), source: this));
            // An image-only button whose picture, command, visibility and enabled state all come
            // from the four Asset properties.
            var asset = new ImageButton();
            asset.SetBinding(ImageButton.SourceProperty, new Binding(nameof(AssetButtonImage), source: this));
            asset.SetBinding(ImageButton.CommandProperty, new Binding(nameof(AssetButtonCommand), source: this));
            asset.SetBinding(IsVisibleProperty, new Binding(nameof(AssetButtonVisible), source: this));
            asset.SetBinding(IsEnabledProperty, new Binding(nameof(AssetButtonEnabled), source: this));

            // The title and spinner stack above a horizontal row holding the four buttons in a
            // fixed order. The white background belongs to this inner layout, so the BottomPadding
            // area outside it keeps the drawer's own background.
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Children = { title, busy, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { primary, peel, info, asset } } }
            };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool ShowBusyTitle
        {
            get => (bool)GetValue(ShowBusyTitleProperty);
            set => SetValue(ShowBusyTitleProperty, value);
        }

        public string PrimaryButtonTitle
        {
            get => (string)GetValue(PrimaryButtonTitleProperty);
            set => SetValue(PrimaryButtonTitleProperty, value);
        }

        public ICommand PrimaryButtonCommand
        {
            get => (ICommand)GetValue(PrimaryButtonCommandProperty);
            set => SetValue(PrimaryButtonCommandProperty, value);
        }

        public bool PrimaryButtonEnabled
        {
            get => (bool)GetValue(PrimaryButtonEnabledProperty);
            set => SetValue(PrimaryButtonEnabledProperty, value);
        }

        public ICommand PeelButtonCommand
        {
            get => (ICommand)GetValue(PeelButtonCommandProperty);
            set => SetValue(PeelButtonCommandProperty, value);
        }

        public ICommand InfoButtonCommand
        {
            get => (ICommand)GetValue(InfoButtonCommandProperty);
            set => SetValue(InfoButtonCommandProperty, value);
        }

        public ICommand AssetButtonCommand
        {
            get => (ICommand)GetValue(AssetButtonCommandProperty);
            set => SetValue(AssetButtonCommandProperty, value);
        }

        public ImageSource AssetButtonImage
        {
            get => (ImageSource)GetValue(AssetButtonImageProperty);
            set => SetValue(AssetButtonImageProperty, value);
        }

        public bool AssetButtonVisible
        {
            get => (bool)GetValue(AssetButtonVisibleProperty);
            set => SetValue(AssetButtonVisibleProperty, value);
        }

        public bool AssetButtonEnabled
        {
            get => (bool)GetValue(AssetButtonEnabledProperty);
            set => SetValue(AssetButtonEnabledProperty, value);
        }

        /// <summary>
        /// Reading returns the stored value. The Padding derived from it is updated only through
        /// the property's change callback.
        /// </summary>
        public double BottomPadding
        {
            get => (double)GetValue(BottomPaddingProperty);
            set => SetValue(BottomPaddingProperty, value);
        }
    }
}
