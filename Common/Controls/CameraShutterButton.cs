/*
 * A view that exposes a bindable Command, null by default; this code stores it and never executes
 * it.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class CameraShutterButton : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CameraShutterButton), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
