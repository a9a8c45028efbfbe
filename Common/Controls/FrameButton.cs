/*
 * Turns a frame into a tappable image button. A transparent ImageButton showing Image fills the
 * frame, and both its click and a tap on the frame itself go through Button_Clicked.
 * Button_Clicked raises ButtonClicked and then runs ButtonCommand.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class FrameButton : Frame
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(FrameButton), null);
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(FrameButton), Color.Default);
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(FrameButton), null);
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(FrameButton), StackOrientation.Horizontal);

        public FrameButton()
        {
            HasShadow = false;
            var button = new ImageButton { BackgroundColor = Color.Transparent };
            // The source is this control, so the image follows Image whatever the frame's binding
            // context is.
            button.SetBinding(ImageButton.SourceProperty, new Binding(nameof(Image), source: this));
            button.Clicked += Button_Clicked;
            Content = button;
            // The tap recognizer lets taps on the frame's own area, outside the inner button, act
            // as clicks too.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Button_Clicked(this, EventArgs.Empty)) });
        }

        public event EventHandler ButtonClicked;

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public void SetPadding(double padding)
        {
            // Applies the same padding on all four sides.
            Padding = new Thickness(padding);
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Does nothing while the frame is disabled.
            if (!IsEnabled)
                return;
            // The event is raised before the command runs. The command runs only when
            // CanExecute(null) returns true, and a null command is skipped.
            ButtonClicked?.Invoke(this, e);
            if (ButtonCommand?.CanExecute(null) == true)
                ButtonCommand.Execute(null);
        }
    }
}
