// Stands in for Xamarin.Forms: Cell, TextCell, ImageCell, SwitchCell, EntryCell, ViewCell and the data templates that make them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
	[Obsolete("IDataTemplate is obsolete as of version 2.0.0. Please use DataTemplate instead.")]
	public interface IDataTemplate
	{
		Func<object> LoadTemplate { get; set; }
	}

#pragma warning disable 0618
	public class ElementTemplate : IDataTemplate
#pragma warning restore 0618
	{
		internal ElementTemplate()
		{
		}

		internal ElementTemplate(Type type) : this()
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			LoadTemplate = () => Activator.CreateInstance(type);
		}

		internal ElementTemplate(Func<object> loadTemplate) : this() => LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));

		internal Func<object> LoadTemplate { get; set; }

#pragma warning disable 0618
		Func<object> IDataTemplate.LoadTemplate
		{
			get => LoadTemplate;
			set => LoadTemplate = value;
		}
#pragma warning restore 0618

		public object CreateContent()
		{
			if (LoadTemplate == null)
				throw new InvalidOperationException("LoadTemplate should not be null");
			if (this is DataTemplateSelector)
				throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
			object item = LoadTemplate();
			SetupContent(item);
			return item;
		}

		internal virtual void SetupContent(object item)
		{
		}
	}

	public class DataTemplate : ElementTemplate
	{
		public DataTemplate()
		{
		}

		public DataTemplate(Type type) : base(type)
		{
		}

		public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
		{
		}

		public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();

		public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

		public void SetBinding(BindableProperty property, BindingBase binding)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			Values.Remove(property);
			Bindings[property] = binding ?? throw new ArgumentNullException(nameof(binding));
		}

		public void SetValue(BindableProperty property, object value)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			Bindings.Remove(property);
			Values[property] = value;
		}

		internal override void SetupContent(object item)
		{
			if (item is BindableObject bindable)
			{
				foreach (KeyValuePair<BindableProperty, BindingBase> kvp in Bindings)
					bindable.SetBinding(kvp.Key, kvp.Value.Clone());
				foreach (KeyValuePair<BindableProperty, object> kvp in Values)
					bindable.SetValue(kvp.Key, kvp.Value);
			}
		}
	}

	public abstract class DataTemplateSelector : DataTemplate
	{
		public DataTemplate SelectTemplate(object item, BindableObject container)
		{
			DataTemplate dataTemplate = OnSelectTemplate(item, container);
			if (dataTemplate is DataTemplateSelector)
				throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
			return dataTemplate;
		}

		protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
	}

	public abstract class Cell : Element
	{
		public const int DefaultCellHeight = 40;

		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

		ObservableCollection<MenuItem> _contextActions;
		double _height = -1;

		public IList<MenuItem> ContextActions
		{
			get
			{
				if (_contextActions == null)
				{
					_contextActions = new ObservableCollection<MenuItem>();
					_contextActions.CollectionChanged += OnContextActionsChanged;
				}
				return _contextActions;
			}
		}

		public bool HasContextActions => _contextActions != null && _contextActions.Count > 0 && IsEnabled;

		public bool IsContextActionsLegacyModeEnabled { get; set; }

		public double Height
		{
			get => _height;
			set
			{
				if (_height == value)
					return;
				OnPropertyChanging();
				_height = value;
				OnPropertyChanged();
			}
		}

		public bool IsEnabled
		{
			get => (bool)GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		public double RenderHeight
		{
			get
			{
				if (RealParent is ListView list)
					return list.HasUnevenRows && Height > 0 ? Height : list.RowHeight > 0 ? list.RowHeight : DefaultCellHeight;
				if (RealParent is TableView table)
					return table.HasUnevenRows && Height > 0 ? Height : table.RowHeight > 0 ? table.RowHeight : DefaultCellHeight;
				return Height > 0 ? Height : DefaultCellHeight;
			}
		}

		public event EventHandler Appearing;

		public event EventHandler Disappearing;

		public event EventHandler ForceUpdateSizeRequested;

		public event EventHandler Tapped;

		/// <summary>
		/// Raises ForceUpdateSizeRequested at once on every call, whereas Xamarin.Forms raises it
		/// only when the parent is a ListView with HasUnevenRows set, and ignores further calls
		/// while one is still queued.
		/// </summary>
		public void ForceUpdateSize() => ForceUpdateSizeRequested?.Invoke(this, EventArgs.Empty);

		protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (_contextActions != null)
				foreach (MenuItem item in _contextActions)
					SetInheritedBindingContext(item, BindingContext);
		}

		protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);

		protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendAppearing() => OnAppearing();

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendDisappearing() => OnDisappearing();

		void OnContextActionsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (MenuItem item in e.OldItems)
					item.Parent = null;
			if (e.NewItems != null)
				foreach (MenuItem item in e.NewItems)
					item.Parent = this;
			OnPropertyChanged(nameof(HasContextActions));
		}
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), default(ICommand),
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is ICommand command)
					command.CanExecuteChanged -= ((TextCell)bindable).OnCommandCanExecuteChanged;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var cell = (TextCell)bindable;
				if (newValue is ICommand command)
				{
					command.CanExecuteChanged += cell.OnCommandCanExecuteChanged;
					cell.IsEnabled = command.CanExecute(cell.CommandParameter);
				}
				else
				{
					cell.IsEnabled = true;
				}
			});

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), default(object),
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var cell = (TextCell)bindable;
				if (cell.Command != null)
					cell.IsEnabled = cell.Command.CanExecute(newValue);
			});

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), default(string));

		public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), default(string));

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);

		public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);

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

		public string Detail
		{
			get => (string)GetValue(DetailProperty);
			set => SetValue(DetailProperty, value);
		}

		public Color DetailColor
		{
			get => (Color)GetValue(DetailColorProperty);
			set => SetValue(DetailColorProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		protected internal override void OnTapped()
		{
			base.OnTapped();
			if (!IsEnabled)
				return;
			Command?.Execute(CommandParameter);
		}

		void OnCommandCanExecuteChanged(object sender, EventArgs eventArgs) => IsEnabled = Command.CanExecute(CommandParameter);
	}

	public class ImageCell : TextCell
	{
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageCell), null);

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource ImageSource
		{
			get => (ImageSource)GetValue(ImageSourceProperty);
			set => SetValue(ImageSourceProperty, value);
		}
	}

	public class SwitchCell : Cell
	{
		public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay,
			propertyChanged: (obj, oldValue, newValue) => ((SwitchCell)obj).OnChanged?.Invoke(obj, new ToggledEventArgs((bool)newValue)));

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell), default(string));

		public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(SwitchCell), Color.Default);

		public Color OnColor
		{
			get => (Color)GetValue(OnColorProperty);
			set => SetValue(OnColorProperty, value);
		}

		public bool On
		{
			get => (bool)GetValue(OnProperty);
			set => SetValue(OnProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public event EventHandler<ToggledEventArgs> OnChanged;
	}

	public class EntryCell : Cell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryCell), null, BindingMode.TwoWay);

		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(EntryCell), null);

		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryCell), null);

		public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(EntryCell), Color.Default);

		public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryCell), Keyboard.Default);

		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(EntryCell), TextAlignment.Start);

		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(EntryCell), TextAlignment.Center);

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}

		public TextAlignment VerticalTextAlignment
		{
			get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
			set => SetValue(VerticalTextAlignmentProperty, value);
		}

		public Keyboard Keyboard
		{
			get => (Keyboard)GetValue(KeyboardProperty);
			set => SetValue(KeyboardProperty, value);
		}

		public string Label
		{
			get => (string)GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		public Color LabelColor
		{
			get => (Color)GetValue(LabelColorProperty);
			set => SetValue(LabelColorProperty, value);
		}

		public string Placeholder
		{
			get => (string)GetValue(PlaceholderProperty);
			set => SetValue(PlaceholderProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public event EventHandler Completed;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
	}

	[ContentProperty(nameof(View))]
	public class ViewCell : Cell
	{
		View _view;

		public View View
		{
			get => _view;
			set
			{
				if (_view == value)
					return;
				OnPropertyChanging();
				if (_view != null)
					RemoveLogicalChild(_view);
				_view = value;
				if (_view != null)
					AddLogicalChild(_view);
				OnPropertyChanged();
			}
		}
	}
}
