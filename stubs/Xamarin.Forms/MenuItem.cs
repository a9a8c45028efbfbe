// Stands in for Xamarin.Forms: BaseMenuItem, MenuItem and ToolbarItem. A host taps one with Activate().
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public abstract class BaseMenuItem : Element
	{
	}

	public class MenuItem : BaseMenuItem
	{
		public static readonly BindableProperty AcceleratorProperty = BindableProperty.CreateAttached("Accelerator", typeof(string), typeof(MenuItem), null);

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null,
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is ICommand command)
					command.CanExecuteChanged -= ((MenuItem)bindable).OnCommandCanExecuteChanged;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var item = (MenuItem)bindable;
				if (newValue is ICommand command)
					command.CanExecuteChanged += item.OnCommandCanExecuteChanged;
				item.RefreshIsEnabled();
			});

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null,
			propertyChanged: (bindable, oldValue, newValue) => ((MenuItem)bindable).RefreshIsEnabled());

		public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);

		public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), default(ImageSource));

		[Obsolete("IconProperty is obsolete as of 4.0.0. Please use IconImageSourceProperty instead.")]
		public static readonly BindableProperty IconProperty = IconImageSourceProperty;

		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true,
			coerceValue: (bindable, value) =>
			{
				var item = (MenuItem)bindable;
				if (!item._refreshing)
					item._isEnabledExplicit = (bool)value;
				return item._isEnabledExplicit && (item.Command?.CanExecute(item.CommandParameter) ?? true);
			});

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);

		bool _isEnabledExplicit = true;
		bool _refreshing;

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public ImageSource IconImageSource
		{
			get => (ImageSource)GetValue(IconImageSourceProperty);
			set => SetValue(IconImageSourceProperty, value);
		}

		[Obsolete("Icon is obsolete as of 4.0.0. Please use IconImageSource instead.")]
		public FileImageSource Icon
		{
			get => GetValue(IconProperty) as FileImageSource;
			set => SetValue(IconProperty, value);
		}

		public bool IsDestructive
		{
			get => (bool)GetValue(IsDestructiveProperty);
			set => SetValue(IsDestructiveProperty, value);
		}

		public bool IsEnabled
		{
			get => (bool)GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public event EventHandler Clicked;

		/// <summary>A tap on the item: runs Command with CommandParameter when enabled, then raises Clicked.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Activate()
		{
			if (IsEnabled)
				Command?.Execute(CommandParameter);
			OnClicked();
		}

		protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);

		void OnCommandCanExecuteChanged(object sender, EventArgs eventArgs) => RefreshIsEnabled();

		void RefreshIsEnabled()
		{
			_refreshing = true;
			try
			{
				SetValueCore(IsEnabledProperty, _isEnabledExplicit, Internals.SetValueFlags.None, SetValuePrivateFlags.Converted);
			}
			finally
			{
				_refreshing = false;
			}
		}
	}

	public class ToolbarItem : MenuItem
	{
		static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(ToolbarItemOrder), typeof(ToolbarItem), ToolbarItemOrder.Default,
			validateValue: (bo, o) =>
			{
				var order = (ToolbarItemOrder)o;
				return order == ToolbarItemOrder.Default || order == ToolbarItemOrder.Primary || order == ToolbarItemOrder.Secondary;
			});

		static readonly BindableProperty PriorityProperty = BindableProperty.Create(nameof(Priority), typeof(int), typeof(ToolbarItem), 0);

		public ToolbarItem()
		{
		}

		public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
		{
			if (activated == null)
				throw new ArgumentNullException(nameof(activated));
			Text = name;
			IconImageSource = icon;
			Clicked += (s, e) => activated();
			Order = order;
			Priority = priority;
		}

		[Obsolete("Name is obsolete as of version 1.3.0. Please use Text instead.")]
		public string Name
		{
			get => Text;
			set => Text = value;
		}

		public ToolbarItemOrder Order
		{
			get => (ToolbarItemOrder)GetValue(OrderProperty);
			set => SetValue(OrderProperty, value);
		}

		public int Priority
		{
			get => (int)GetValue(PriorityProperty);
			set => SetValue(PriorityProperty, value);
		}

		[Obsolete("Activated is obsolete as of version 1.3.0. Please use Clicked instead.")]
		public event EventHandler Activated
		{
			add => Clicked += value;
			remove => Clicked -= value;
		}
	}
}
