// Stands in for MR.Gestures' IGestureAwareControl and its gesture commands. Host hooks: control.SendTap(point) raises
// Down, Up, Tapping and Tapped; control.SendLongPress(point) raises Down, Up and LongPressed; each gesture runs its
// event, then its command (with the CommandParameter if set, else the event arguments, as MR.Gestures passes them).
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    public enum Gesture
    {
        Down,
        Up,
        Tapping,
        Tapped,
        LongPressed,
    }

    public interface IGestureAwareControl
    {
        event EventHandler<DownUpEventArgs> Down;

        event EventHandler<DownUpEventArgs> Up;

        event EventHandler<TapEventArgs> Tapping;

        event EventHandler<TapEventArgs> Tapped;

        event EventHandler<LongPressEventArgs> LongPressed;

        internal void RaiseEvent(Gesture gesture, BaseGestureEventArgs e);
    }

    internal static class GestureProperties
    {
        public static readonly BindableProperty DownCommand = Create("DownCommand", typeof(ICommand));
        public static readonly BindableProperty DownCommandParameter = Create("DownCommandParameter", typeof(object));
        public static readonly BindableProperty UpCommand = Create("UpCommand", typeof(ICommand));
        public static readonly BindableProperty UpCommandParameter = Create("UpCommandParameter", typeof(object));
        public static readonly BindableProperty TappingCommand = Create("TappingCommand", typeof(ICommand));
        public static readonly BindableProperty TappingCommandParameter = Create("TappingCommandParameter", typeof(object));
        public static readonly BindableProperty TappedCommand = Create("TappedCommand", typeof(ICommand));
        public static readonly BindableProperty TappedCommandParameter = Create("TappedCommandParameter", typeof(object));
        public static readonly BindableProperty LongPressedCommand = Create("LongPressedCommand", typeof(ICommand));
        public static readonly BindableProperty LongPressedCommandParameter = Create("LongPressedCommandParameter", typeof(object));

        static BindableProperty Create(string name, Type type) => BindableProperty.Create(name, type, typeof(IGestureAwareControl), null);
    }

    public static class GestureHost
    {
        public static void SendTap(this IGestureAwareControl control, Point at)
        {
            Send(control, Gesture.Down, new DownUpEventArgs { TriggeringTouches = new[] { 0 } }, at);
            Send(control, Gesture.Up, new DownUpEventArgs { TriggeringTouches = new[] { 0 } }, at);
            Send(control, Gesture.Tapping, new TapEventArgs { NumberOfTaps = 1 }, at);
            Send(control, Gesture.Tapped, new TapEventArgs { NumberOfTaps = 1 }, at);
        }

        public static void SendLongPress(this IGestureAwareControl control, Point at, long duration = 1000)
        {
            Send(control, Gesture.Down, new DownUpEventArgs { TriggeringTouches = new[] { 0 } }, at);
            Send(control, Gesture.Up, new DownUpEventArgs { TriggeringTouches = new[] { 0 } }, at);
            Send(control, Gesture.LongPressed, new LongPressEventArgs { NumberOfTaps = 1, Duration = duration }, at);
        }

        public static void Send(this IGestureAwareControl control, Gesture gesture, BaseGestureEventArgs e, params Point[] touches)
        {
            var element = (VisualElement)control;
            e.Sender = control;
            e.Touches = touches;
            // ViewPosition here is the element's Bounds, which Xamarin.Forms gives relative to the
            // parent layout. MR.Gestures reports the view's absolute position on screen.
            e.ViewPosition = element.Bounds;
            control.RaiseEvent(gesture, e);
            var (commandProperty, parameterProperty) = gesture switch
            {
                Gesture.Down => (GestureProperties.DownCommand, GestureProperties.DownCommandParameter),
                Gesture.Up => (GestureProperties.UpCommand, GestureProperties.UpCommandParameter),
                Gesture.Tapping => (GestureProperties.TappingCommand, GestureProperties.TappingCommandParameter),
                Gesture.Tapped => (GestureProperties.TappedCommand, GestureProperties.TappedCommandParameter),
                _ => (GestureProperties.LongPressedCommand, GestureProperties.LongPressedCommandParameter),
            };
            var command = (ICommand)element.GetValue(commandProperty);
            object parameter = element.GetValue(parameterProperty) ?? e;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
