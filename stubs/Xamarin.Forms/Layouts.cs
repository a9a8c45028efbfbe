// Stands in for Xamarin.Forms: Layout, Layout<T>, StackLayout, Grid (definitions and attached row/column), AbsoluteLayout, ContentView,
// ScrollView, Frame and RefreshView. Children and properties are kept; nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public abstract class Layout : View
	{
		public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

		public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);

		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
			propertyChanged: (bindable, oldValue, newValue) => ((Layout)bindable).InvalidateLayout(),
			defaultValueCreator: bindable => ((Layout)bindable).PaddingDefaultValueCreator());

		protected internal Layout()
		{
			InternalChildren.CollectionChanged += InternalChildrenOnCollectionChanged;
		}

		public bool IsClippedToBounds
		{
			get => (bool)GetValue(IsClippedToBoundsProperty);
			set => SetValue(IsClippedToBoundsProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public bool CascadeInputTransparent
		{
			get => (bool)GetValue(CascadeInputTransparentProperty);
			set => SetValue(CascadeInputTransparentProperty, value);
		}

		public IReadOnlyList<Element> Children => InternalChildren;

		internal ObservableCollection<Element> InternalChildren { get; } = new ObservableCollection<Element>();

		public event EventHandler LayoutChanged;

		public void ForceLayout() => SizeAllocated(Width, Height);

		/// <summary>
		/// Passes the region straight to child.Layout. Xamarin.Forms first shrinks the region by
		/// the child's Margin, and for a View whose HorizontalOptions or VerticalOptions are not
		/// Fill it measures the child and aligns it within the region.
		/// </summary>
		public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region) => child.Layout(region);

		public void LowerChild(View view)
		{
			if (!InternalChildren.Contains(view) || InternalChildren.First() == view)
				return;
			InternalChildren.Move(InternalChildren.IndexOf(view), 0);
			OnChildrenReordered();
		}

		public void RaiseChild(View view)
		{
			if (!InternalChildren.Contains(view) || InternalChildren.Last() == view)
				return;
			InternalChildren.Move(InternalChildren.IndexOf(view), InternalChildren.Count - 1);
			OnChildrenReordered();
		}

		protected virtual void InvalidateLayout() => InvalidateMeasure();

		protected abstract void LayoutChildren(double x, double y, double width, double height);

		/// <summary>
		/// A child's measure change only reaches the empty virtual hook below; in Xamarin.Forms it
		/// also invalidates this layout.
		/// </summary>
		protected override void OnChildMeasureInvalidated(object sender, EventArgs e) => OnChildMeasureInvalidated();

		protected virtual void OnChildMeasureInvalidated()
		{
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			UpdateChildrenLayout();
		}

		/// <summary>
		/// This hook and the next are never consulted in this stub, because every add or remove
		/// invalidates the layout. Xamarin.Forms invalidates only when the hook returns true, so an
		/// override returning false changes nothing here.
		/// </summary>
		protected virtual bool ShouldInvalidateOnChildAdded(View child) => true;

		protected virtual bool ShouldInvalidateOnChildRemoved(View child) => true;

		/// <summary>
		/// Always calls LayoutChildren and raises LayoutChanged. Xamarin.Forms skips the pass when
		/// the layout should not lay out its children, and raises LayoutChanged only when some
		/// child's bounds differ afterwards.
		/// </summary>
		protected void UpdateChildrenLayout()
		{
			Thickness padding = Padding;
			LayoutChildren(padding.Left, padding.Top, Math.Max(0, Width - padding.HorizontalThickness), Math.Max(0, Height - padding.VerticalThickness));
			LayoutChanged?.Invoke(this, EventArgs.Empty);
		}

		internal virtual Thickness PaddingDefaultValueCreator() => default(Thickness);

		void InternalChildrenOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Move)
			{
				MoveLogicalChild((Element)e.NewItems[0], e.NewStartingIndex);
				return;
			}
			if (e.OldItems != null)
				foreach (Element item in e.OldItems)
					RemoveLogicalChild(item);
			if (e.Action == NotifyCollectionChangedAction.Reset)
				foreach (Element item in LogicalChildren.ToArray())
					RemoveLogicalChild(item);
			if (e.NewItems != null)
			{
				int index = e.NewStartingIndex;
				foreach (Element item in e.NewItems)
					AddLogicalChild(item, index < 0 ? -1 : index++);
			}
			InvalidateLayout();
		}
	}

	[ContentProperty(nameof(Children))]
	public abstract class Layout<T> : Layout where T : View
	{
		readonly ElementCollection<T> _children;

		protected Layout()
		{
			_children = new ElementCollection<T>(InternalChildren);
		}

		public new IList<T> Children => _children;

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			if (child is T typedChild)
				OnAdded(typedChild);
		}

		protected override void OnChildRemoved(Element child)
		{
			base.OnChildRemoved(child);
			if (child is T typedChild)
				OnRemoved(typedChild);
		}

		protected virtual void OnAdded(T view)
		{
		}

		protected virtual void OnRemoved(T view)
		{
		}
	}

	public class StackLayout : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

		public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

		public StackOrientation Orientation
		{
			get => (StackOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public double Spacing
		{
			get => (double)GetValue(SpacingProperty);
			set => SetValue(SpacingProperty, value);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
		}
	}

	public interface IDefinition
	{
		event EventHandler SizeChanged;
	}

	public sealed class RowDefinition : BindableObject, IDefinition
	{
		public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), new GridLength(1, GridUnitType.Star),
			propertyChanged: (bindable, oldValue, newValue) => ((RowDefinition)bindable).SizeChanged?.Invoke(bindable, EventArgs.Empty));

		[TypeConverter(typeof(GridLengthTypeConverter))]
		public GridLength Height
		{
			get => (GridLength)GetValue(HeightProperty);
			set => SetValue(HeightProperty, value);
		}

		public event EventHandler SizeChanged;
	}

	public sealed class ColumnDefinition : BindableObject, IDefinition
	{
		public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), new GridLength(1, GridUnitType.Star),
			propertyChanged: (bindable, oldValue, newValue) => ((ColumnDefinition)bindable).SizeChanged?.Invoke(bindable, EventArgs.Empty));

		[TypeConverter(typeof(GridLengthTypeConverter))]
		public GridLength Width
		{
			get => (GridLength)GetValue(WidthProperty);
			set => SetValue(WidthProperty, value);
		}

		public event EventHandler SizeChanged;
	}

	public class DefinitionCollection<T> : IList<T>, ICollection<T> where T : IDefinition
	{
		readonly List<T> _internalList = new List<T>();

		internal DefinitionCollection()
		{
		}

		public void Add(T item)
		{
			_internalList.Add(item);
			item.SizeChanged += OnItemSizeChanged;
			OnItemSizeChanged(this, EventArgs.Empty);
		}

		public void Clear()
		{
			foreach (T item in _internalList)
				item.SizeChanged -= OnItemSizeChanged;
			_internalList.Clear();
			OnItemSizeChanged(this, EventArgs.Empty);
		}

		public bool Contains(T item) => _internalList.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => _internalList.CopyTo(array, arrayIndex);

		public int Count => _internalList.Count;

		public bool IsReadOnly => false;

		public bool Remove(T item)
		{
			item.SizeChanged -= OnItemSizeChanged;
			bool success = _internalList.Remove(item);
			if (success)
				OnItemSizeChanged(this, EventArgs.Empty);
			return success;
		}

		IEnumerator IEnumerable.GetEnumerator() => _internalList.GetEnumerator();

		public IEnumerator<T> GetEnumerator() => _internalList.GetEnumerator();

		public int IndexOf(T item) => _internalList.IndexOf(item);

		public void Insert(int index, T item)
		{
			_internalList.Insert(index, item);
			item.SizeChanged += OnItemSizeChanged;
			OnItemSizeChanged(this, EventArgs.Empty);
		}

		public T this[int index]
		{
			get => _internalList[index];
			set
			{
				_internalList[index] = value;
				value.SizeChanged += OnItemSizeChanged;
				OnItemSizeChanged(this, EventArgs.Empty);
			}
		}

		public void RemoveAt(int index)
		{
			T item = _internalList[index];
			_internalList.RemoveAt(index);
			item.SizeChanged -= OnItemSizeChanged;
			OnItemSizeChanged(this, EventArgs.Empty);
		}

		public event EventHandler ItemSizeChanged;

		void OnItemSizeChanged(object sender, EventArgs e) => ItemSizeChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
	{
	}

	public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
	{
	}

	public class Grid : Layout<View>
	{
		public interface IGridList<T> : IList<T> where T : View
		{
			void Add(View view, int left, int top);

			void Add(View view, int left, int right, int top, int bottom);

			void AddHorizontal(IEnumerable<View> views);

			void AddHorizontal(View view);

			void AddVertical(IEnumerable<View> views);

			void AddVertical(View view);
		}

		/// <summary>
		/// Setting Row, Column or a span on a child does not invalidate the Grid here;
		/// Xamarin.Forms listens to its children's property changes for these and invalidates the
		/// layout.
		/// </summary>
		public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), default(int), validateValue: (bindable, value) => (int)value >= 0);

		public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (bindable, value) => (int)value >= 1);

		public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), default(int), validateValue: (bindable, value) => (int)value >= 0);

		public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (bindable, value) => (int)value >= 1);

		public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);

		public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

		/// <summary>
		/// The collections created here are never hooked to the Grid. Xamarin.Forms subscribes the
		/// Grid to each collection's ItemSizeChanged, so adding, removing or resizing a definition
		/// invalidates the layout; in this stub it does not.
		/// </summary>
		public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
			validateValue: (bindable, value) => value != null,
			defaultValueCreator: bindable => new ColumnDefinitionCollection());

		public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
			validateValue: (bindable, value) => value != null,
			defaultValueCreator: bindable => new RowDefinitionCollection());

		readonly GridElementCollection _children;

		public Grid()
		{
			_children = new GridElementCollection(InternalChildren, this);
		}

		public new IGridList<View> Children => _children;

		[TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
		public ColumnDefinitionCollection ColumnDefinitions
		{
			get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
			set => SetValue(ColumnDefinitionsProperty, value);
		}

		public double ColumnSpacing
		{
			get => (double)GetValue(ColumnSpacingProperty);
			set => SetValue(ColumnSpacingProperty, value);
		}

		[TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
		public RowDefinitionCollection RowDefinitions
		{
			get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
			set => SetValue(RowDefinitionsProperty, value);
		}

		public double RowSpacing
		{
			get => (double)GetValue(RowSpacingProperty);
			set => SetValue(RowSpacingProperty, value);
		}

		public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

		public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

		public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

		public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

		public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

		public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

		public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (RowDefinition row in RowDefinitions)
				SetInheritedBindingContext(row, BindingContext);
			foreach (ColumnDefinition column in ColumnDefinitions)
				SetInheritedBindingContext(column, BindingContext);
		}

		sealed class GridElementCollection : ElementCollection<View>, IGridList<View>
		{
			readonly Grid _parent;

			public GridElementCollection(ObservableCollection<Element> inner, Grid parent) : base(inner) => _parent = parent;

			public void Add(View view, int left, int top)
			{
				if (left < 0)
					throw new ArgumentOutOfRangeException(nameof(left));
				if (top < 0)
					throw new ArgumentOutOfRangeException(nameof(top));
				Add(view, left, left + 1, top, top + 1);
			}

			public void Add(View view, int left, int right, int top, int bottom)
			{
				if (left < 0)
					throw new ArgumentOutOfRangeException(nameof(left));
				if (top < 0)
					throw new ArgumentOutOfRangeException(nameof(top));
				if (left >= right)
					throw new ArgumentOutOfRangeException(nameof(right));
				if (top >= bottom)
					throw new ArgumentOutOfRangeException(nameof(bottom));
				if (view == null)
					throw new ArgumentNullException(nameof(view));
				SetRow(view, top);
				SetRowSpan(view, bottom - top);
				SetColumn(view, left);
				SetColumnSpan(view, right - left);
				Add(view);
			}

			public void AddHorizontal(IEnumerable<View> views)
			{
				foreach (View view in views ?? throw new ArgumentNullException(nameof(views)))
					AddHorizontal(view);
			}

			public void AddHorizontal(View view)
			{
				if (view == null)
					throw new ArgumentNullException(nameof(view));
				int rows = RowCount();
				int columns = ColumnCount();
				if (rows <= 1)
					Add(view, columns, columns + 1, 0, 1);
				else
					Add(view, columns, columns + 1, 0, rows);
			}

			public void AddVertical(IEnumerable<View> views)
			{
				foreach (View view in views ?? throw new ArgumentNullException(nameof(views)))
					AddVertical(view);
			}

			public void AddVertical(View view)
			{
				if (view == null)
					throw new ArgumentNullException(nameof(view));
				int rows = RowCount();
				int columns = ColumnCount();
				if (columns <= 1)
					Add(view, 0, 1, rows, rows + 1);
				else
					Add(view, 0, columns, rows, rows + 1);
			}

			int ColumnCount() => Math.Max(this.Max<View, int?>(w => GetColumn(w) + GetColumnSpan(w)) ?? 0, _parent.ColumnDefinitions.Count);

			int RowCount() => Math.Max(this.Max<View, int?>(w => GetRow(w) + GetRowSpan(w)) ?? 0, _parent.RowDefinitions.Count);
		}
	}

	public class AbsoluteLayout : Layout<View>
	{
		public interface IAbsoluteList<T> : IList<T> where T : View
		{
			void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);

			void Add(View view, Point position);
		}

		public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

		public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));

		readonly AbsoluteElementCollection _children;

		public AbsoluteLayout()
		{
			_children = new AbsoluteElementCollection(InternalChildren);
		}

		public static double AutoSize => -1;

		public new IAbsoluteList<View> Children => _children;

		public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);

		[TypeConverter(typeof(BoundsTypeConverter))]
		public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);

		public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

		public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
		}

		sealed class AbsoluteElementCollection : ElementCollection<View>, IAbsoluteList<View>
		{
			public AbsoluteElementCollection(ObservableCollection<Element> inner) : base(inner)
			{
			}

			public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
			{
				SetLayoutBounds(view, bounds);
				SetLayoutFlags(view, flags);
				Add(view);
			}

			public void Add(View view, Point position)
			{
				SetLayoutBounds(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize));
				Add(view);
			}
		}
	}

	/// <summary>
	/// This stub has no ControlTemplate, so ContentView below puts its Content straight into the
	/// children. Xamarin.Forms' TemplatedView can instead route the Content through a template's
	/// ContentPresenter.
	/// </summary>
	public class TemplatedView : Layout
	{
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
		}
	}

	[ContentProperty(nameof(Content))]
	public class ContentView : TemplatedView
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var view = (ContentView)bindable;
				if (oldValue is View oldView)
					view.InternalChildren.Remove(oldView);
				if (newValue is View newView)
					view.InternalChildren.Add(newView);
			});

		public View Content
		{
			get => (View)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}
	}

	public class ScrolledEventArgs : EventArgs
	{
		public ScrolledEventArgs(double x, double y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		public double ScrollX { get; }

		public double ScrollY { get; }
	}

	[ContentProperty(nameof(Content))]
	public class ScrollView : Layout
	{
		public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

		static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);
		public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;

		static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0d);
		public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;

		static readonly BindablePropertyKey ContentSizePropertyKey = BindableProperty.CreateReadOnly(nameof(ContentSize), typeof(Size), typeof(ScrollView), default(Size));
		public static readonly BindableProperty ContentSizeProperty = ContentSizePropertyKey.BindableProperty;

		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

		View _content;

		public View Content
		{
			get => _content;
			set
			{
				if (_content == value)
					return;
				OnPropertyChanging();
				if (_content != null)
					InternalChildren.Remove(_content);
				_content = value;
				if (_content != null)
					InternalChildren.Add(_content);
				OnPropertyChanged();
			}
		}

		public Size ContentSize => (Size)GetValue(ContentSizeProperty);

		public ScrollOrientation Orientation
		{
			get => (ScrollOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public double ScrollX => (double)GetValue(ScrollXProperty);

		public double ScrollY => (double)GetValue(ScrollYProperty);

		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
			set => SetValue(HorizontalScrollBarVisibilityProperty, value);
		}

		public ScrollBarVisibility VerticalScrollBarVisibility
		{
			get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
			set => SetValue(VerticalScrollBarVisibilityProperty, value);
		}

		public event EventHandler<ScrolledEventArgs> Scrolled;

		/// <summary>
		/// Sets the position at once and returns a finished task, ignoring animated. In
		/// Xamarin.Forms the request goes to the platform renderer, and the task completes when
		/// scrolling ends.
		/// </summary>
		public Task ScrollToAsync(double x, double y, bool animated)
		{
			SetScrolledPosition(x, y);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Ignores position and animated and scrolls to the element's X and Y, keeping the current
		/// offset on any axis where that coordinate is negative. Xamarin.Forms throws
		/// ArgumentException for an element that is not inside this ScrollView, and lets the
		/// renderer place the element by position.
		/// </summary>
		public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
		{
			if (element is VisualElement visual)
				SetScrolledPosition(visual.X < 0 ? ScrollX : visual.X, visual.Y < 0 ? ScrollY : visual.Y);
			return Task.CompletedTask;
		}

		public void SetScrolledPosition(double x, double y)
		{
			if (ScrollX == x && ScrollY == y)
				return;
			SetValue(ScrollXPropertyKey, x);
			SetValue(ScrollYPropertyKey, y);
			Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
		}
	}

	public class Frame : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);

		[Obsolete("OutlineColorProperty is obsolete as of version 3.0.0. Please use BorderColorProperty instead.")]
		public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;

		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f,
			validateValue: (bindable, value) => (float)value == -1.0f || (float)value >= 0f);

		public bool HasShadow
		{
			get => (bool)GetValue(HasShadowProperty);
			set => SetValue(HasShadowProperty, value);
		}

		[Obsolete("OutlineColor is obsolete as of version 3.0.0. Please use BorderColor instead.")]
		public Color OutlineColor
		{
			get => (Color)GetValue(OutlineColorProperty);
			set => SetValue(OutlineColorProperty, value);
		}

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public float CornerRadius
		{
			get => (float)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		internal override Thickness PaddingDefaultValueCreator() => new Thickness(20);
	}

	public class RefreshView : ContentView
	{
		/// <summary>
		/// Unlike Xamarin.Forms, this stub does no coercion, so IsRefreshing can become true while
		/// the view is disabled or the Command cannot execute, and Refreshing is still raised then.
		/// Xamarin.Forms forces the value back to false in those cases.
		/// </summary>
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var view = (RefreshView)bindable;
				if (!(bool)newValue)
					return;
				view.Refreshing?.Invoke(view, EventArgs.Empty);
				if (view.Command != null && view.Command.CanExecute(view.CommandParameter))
					view.Command.Execute(view.CommandParameter);
			});

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null);

		public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);

		public bool IsRefreshing
		{
			get => (bool)GetValue(IsRefreshingProperty);
			set => SetValue(IsRefreshingProperty, value);
		}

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

		public Color RefreshColor
		{
			get => (Color)GetValue(RefreshColorProperty);
			set => SetValue(RefreshColorProperty, value);
		}

		public event EventHandler Refreshing;
	}
}
