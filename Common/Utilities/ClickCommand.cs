using System;
using System.Windows.Input;

namespace Common.Utilities
{
    /// <summary>
    /// A command for buttons and cells that ignores a second tap coming right after the first, so a double tap does not
    /// open a page twice.
    /// </summary>
    public class ClickCommand : ICommand
    {
        static readonly TimeSpan DoubleTapInterval = TimeSpan.FromMilliseconds(500);

        readonly Action<object> execute;
        DateTime lastExecuted = DateTime.MinValue;

        public event EventHandler CanExecuteChanged;

        public ClickCommand(Action execute) : this(_ => execute())
        {
        }

        public ClickCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var now = DateTime.UtcNow;
            if (now - lastExecuted < DoubleTapInterval)
            {
                return;
            }
            lastExecuted = now;
            execute(parameter);
        }
    }
}
