// Stands in for MR.Gestures' gesture-aware Xamarin.Forms layouts (StackLayout, Grid, ContentView): the Xamarin.Forms
// layout with the gesture events and commands the app uses; the host raises them through GestureHost.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>
    /// This stub has only five gestures, and Grid and ContentView below have the same five.
    /// MR.Gestures' layouts also raise LongPressing, DoubleTapped, Panning, Pinching, Rotating and
    /// Swiped, each with a command and parameter, and none of those exist here.
    /// </summary>
    public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
    {
        public static readonly BindableProperty DownCommandProperty = GestureProperties.DownCommand;
        public static readonly BindableProperty DownCommandParameterProperty = GestureProperties.DownCommandParameter;
        public static readonly BindableProperty UpCommandProperty = GestureProperties.UpCommand;
        public static readonly BindableProperty UpCommandParameterProperty = GestureProperties.UpCommandParameter;
        public static readonly BindableProperty TappingCommandProperty = GestureProperties.TappingCommand;
        public static readonly BindableProperty TappingCommandParameterProperty = GestureProperties.TappingCommandParameter;
        public static readonly BindableProperty TappedCommandProperty = GestureProperties.TappedCommand;
        public static readonly BindableProperty TappedCommandParameterProperty = GestureProperties.TappedCommandParameter;
        public static readonly BindableProperty LongPressedCommandProperty = GestureProperties.LongPressedCommand;
        public static readonly BindableProperty LongPressedCommandParameterProperty = GestureProperties.LongPressedCommandParameter;

        public event EventHandler<DownUpEventArgs> Down;
        public event EventHandler<DownUpEventArgs> Up;
        public event EventHandler<TapEventArgs> Tapping;
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public ICommand DownCommand { get => (ICommand)GetValue(DownCommandProperty); set => SetValue(DownCommandProperty, value); }
        public object DownCommandParameter { get => GetValue(DownCommandParameterProperty); set => SetValue(DownCommandParameterProperty, value); }
        public ICommand UpCommand { get => (ICommand)GetValue(UpCommandProperty); set => SetValue(UpCommandProperty, value); }
        public object UpCommandParameter { get => GetValue(UpCommandParameterProperty); set => SetValue(UpCommandParameterProperty, value); }
        public ICommand TappingCommand { get => (ICommand)GetValue(TappingCommandProperty); set => SetValue(TappingCommandProperty, value); }
        public object TappingCommandParameter { get => GetValue(TappingCommandParameterProperty); set => SetValue(TappingCommandParameterProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public object TappedCommandParameter { get => GetValue(TappedCommandParameterProperty); set => SetValue(TappedCommandParameterProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
        public object LongPressedCommandParameter { get => GetValue(LongPressedCommandParameterProperty); set => SetValue(LongPressedCommandParameterProperty, value); }

        void IGestureAwareControl.RaiseEvent(Gesture gesture, BaseGestureEventArgs e)
        {
            switch (gesture)
            {
                case Gesture.Down: Down?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Up: Up?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Tapping: Tapping?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.Tapped: Tapped?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.LongPressed: LongPressed?.Invoke(this, (LongPressEventArgs)e); break;
            }
        }
    }

    public class Grid : Xamarin.Forms.Grid, IGestureAwareControl
    {
        public static readonly BindableProperty DownCommandProperty = GestureProperties.DownCommand;
        public static readonly BindableProperty DownCommandParameterProperty = GestureProperties.DownCommandParameter;
        public static readonly BindableProperty UpCommandProperty = GestureProperties.UpCommand;
        public static readonly BindableProperty UpCommandParameterProperty = GestureProperties.UpCommandParameter;
        public static readonly BindableProperty TappingCommandProperty = GestureProperties.TappingCommand;
        public static readonly BindableProperty TappingCommandParameterProperty = GestureProperties.TappingCommandParameter;
        public static readonly BindableProperty TappedCommandProperty = GestureProperties.TappedCommand;
        public static readonly BindableProperty TappedCommandParameterProperty = GestureProperties.TappedCommandParameter;
        public static readonly BindableProperty LongPressedCommandProperty = GestureProperties.LongPressedCommand;
        public static readonly BindableProperty LongPressedCommandParameterProperty = GestureProperties.LongPressedCommandParameter;

        public event EventHandler<DownUpEventArgs> Down;
        public event EventHandler<DownUpEventArgs> Up;
        public event EventHandler<TapEventArgs> Tapping;
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public ICommand DownCommand { get => (ICommand)GetValue(DownCommandProperty); set => SetValue(DownCommandProperty, value); }
        public object DownCommandParameter { get => GetValue(DownCommandParameterProperty); set => SetValue(DownCommandParameterProperty, value); }
        public ICommand UpCommand { get => (ICommand)GetValue(UpCommandProperty); set => SetValue(UpCommandProperty, value); }
        public object UpCommandParameter { get => GetValue(UpCommandParameterProperty); set => SetValue(UpCommandParameterProperty, value); }
        public ICommand TappingCommand { get => (ICommand)GetValue(TappingCommandProperty); set => SetValue(TappingCommandProperty, value); }
        public object TappingCommandParameter { get => GetValue(TappingCommandParameterProperty); set => SetValue(TappingCommandParameterProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public object TappedCommandParameter { get => GetValue(TappedCommandParameterProperty); set => SetValue(TappedCommandParameterProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
        public object LongPressedCommandParameter { get => GetValue(LongPressedCommandParameterProperty); set => SetValue(LongPressedCommandParameterProperty, value); }

        void IGestureAwareControl.RaiseEvent(Gesture gesture, BaseGestureEventArgs e)
        {
            switch (gesture)
            {
                case Gesture.Down: Down?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Up: Up?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Tapping: Tapping?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.Tapped: Tapped?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.LongPressed: LongPressed?.Invoke(this, (LongPressEventArgs)e); break;
            }
        }
    }

    public class ContentView : Xamarin.Forms.ContentView, IGestureAwareControl
    {
        public static readonly BindableProperty DownCommandProperty = GestureProperties.DownCommand;
        public static readonly BindableProperty DownCommandParameterProperty = GestureProperties.DownCommandParameter;
        public static readonly BindableProperty UpCommandProperty = GestureProperties.UpCommand;
        public static readonly BindableProperty UpCommandParameterProperty = GestureProperties.UpCommandParameter;
        public static readonly BindableProperty TappingCommandProperty = GestureProperties.TappingCommand;
        public static readonly BindableProperty TappingCommandParameterProperty = GestureProperties.TappingCommandParameter;
        public static readonly BindableProperty TappedCommandProperty = GestureProperties.TappedCommand;
        public static readonly BindableProperty TappedCommandParameterProperty = GestureProperties.TappedCommandParameter;
        public static readonly BindableProperty LongPressedCommandProperty = GestureProperties.LongPressedCommand;
        public static readonly BindableProperty LongPressedCommandParameterProperty = GestureProperties.LongPressedCommandParameter;

        public event EventHandler<DownUpEventArgs> Down;
        public event EventHandler<DownUpEventArgs> Up;
        public event EventHandler<TapEventArgs> Tapping;
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressed;

        public ICommand DownCommand { get => (ICommand)GetValue(DownCommandProperty); set => SetValue(DownCommandProperty, value); }
        public object DownCommandParameter { get => GetValue(DownCommandParameterProperty); set => SetValue(DownCommandParameterProperty, value); }
        public ICommand UpCommand { get => (ICommand)GetValue(UpCommandProperty); set => SetValue(UpCommandProperty, value); }
        public object UpCommandParameter { get => GetValue(UpCommandParameterProperty); set => SetValue(UpCommandParameterProperty, value); }
        public ICommand TappingCommand { get => (ICommand)GetValue(TappingCommandProperty); set => SetValue(TappingCommandProperty, value); }
        public object TappingCommandParameter { get => GetValue(TappingCommandParameterProperty); set => SetValue(TappingCommandParameterProperty, value); }
        public ICommand TappedCommand { get => (ICommand)GetValue(TappedCommandProperty); set => SetValue(TappedCommandProperty, value); }
        public object TappedCommandParameter { get => GetValue(TappedCommandParameterProperty); set => SetValue(TappedCommandParameterProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
        public object LongPressedCommandParameter { get => GetValue(LongPressedCommandParameterProperty); set => SetValue(LongPressedCommandParameterProperty, value); }

        void IGestureAwareControl.RaiseEvent(Gesture gesture, BaseGestureEventArgs e)
        {
            switch (gesture)
            {
                case Gesture.Down: Down?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Up: Up?.Invoke(this, (DownUpEventArgs)e); break;
                case Gesture.Tapping: Tapping?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.Tapped: Tapped?.Invoke(this, (TapEventArgs)e); break;
                case Gesture.LongPressed: LongPressed?.Invoke(this, (LongPressEventArgs)e); break;
            }
        }
    }
}
