// Stands in for Xamarin.Forms: Command and Command<T>.
using System;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public class Command : ICommand
	{
		readonly Func<object, bool> _canExecute;
		readonly Action<object> _execute;

		public Command(Action<object> execute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		public Command(Action execute) : this(o => execute())
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
		}

		public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
		{
			_canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
		}

		public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
			if (canExecute == null)
				throw new ArgumentNullException(nameof(canExecute));
		}

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

		/// <summary>
		/// This stub holds CanExecuteChanged handlers by strong reference, unlike Xamarin.Forms,
		/// whose Command keeps them through a weak event manager, so a subscriber stays reachable
		/// from the command until removed.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public void Execute(object parameter) => _execute(parameter);

		public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class Command<T> : Command
	{
		public Command(Action<T> execute) : base(o =>
		{
			if (IsValidParameter(o))
				execute((T)o);
		})
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
		}

		public Command(Action<T> execute, Func<T, bool> canExecute) : base(o =>
		{
			if (IsValidParameter(o))
				execute((T)o);
		}, o => IsValidParameter(o) && canExecute((T)o))
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
			if (canExecute == null)
				throw new ArgumentNullException(nameof(canExecute));
		}

		static bool IsValidParameter(object o)
		{
			if (o != null)
				return o is T;
			Type t = typeof(T);
			if (Nullable.GetUnderlyingType(t) != null)
				return true;
			return !t.IsValueType;
		}
	}
}
