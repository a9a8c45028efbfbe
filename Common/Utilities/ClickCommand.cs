/*
 * Command that runs a delegate but drops any call that arrives within an interval of the last call
 * that ran, timed on the UTC clock.
 */
using System;
using System.Windows.Input;

namespace Common.Utilities
{
    // Ignores a second tap right after the first, so a double tap does not open a page twice
    public class ClickCommand : ICommand
    {
        readonly Action<object> execute;
        readonly TimeSpan doubleTapInterval;
        /// <summary>
        /// MinValue makes the first call always run.
        /// </summary>
        DateTime lastExecuted = DateTime.MinValue;

        public event EventHandler CanExecuteChanged;

        public ClickCommand(Action execute) : this(_ => execute())
        {
        }

        public ClickCommand(Action<object> execute, int doubleTapMilliseconds = 500)
        {
            this.execute = execute;
            doubleTapInterval = TimeSpan.FromMilliseconds(doubleTapMilliseconds);
        }

        /// <summary>
        /// Always true, so a bound control stays enabled; the dropping happens in Execute.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var now = DateTime.UtcNow;
            // With the default 500 ms, taps at 0, 300 and 600 ms run at 0 and 600. The dropped tap
            // at 300 does not restart the interval.
            if (now - lastExecuted < doubleTapInterval)
            {
                return;
            }
            lastExecuted = now;
            execute(parameter);
        }
    }
}
