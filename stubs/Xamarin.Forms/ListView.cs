// Stands in for Xamarin.Forms: ItemsView<T>, ListView and the templated-items list that realizes its cells, and TableView with its sections.
// A host reads ListView.TemplatedItems (the cells made from ItemTemplate for every item, each group's header cell first when grouping)
// and taps with ListView.NotifyRowTapped / NotifyItemTapped, or TableView.SendCellTapped for a table's cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	/// <summary>The cells of an items view, made on first read after a change of items, template or grouping. Without grouping there is one
	/// cell per item; with grouping each group gives its header cell followed by its items' cells. A cell made for the same item with the
	/// same template is kept across changes.</summary>
	public sealed class TemplatedItemsList<TView, TItem> : IReadOnlyList<TItem> where TView : ItemsView<TItem> where TItem : BindableObject
	{
		/// <summary>
		/// Unlike the TemplatedItemsList in Xamarin.Forms, which raises CollectionChanged with each
		/// change to its cells, this stub only raises Invalidated. It rebuilds all of its cells on
		/// the next read.
		/// </summary>
		readonly TView _itemsView;
		readonly List<TItem> _cells = new List<TItem>();
		readonly HashSet<TItem> _headers = new HashSet<TItem>();
		readonly List<object> _groups = new List<object>();
		readonly List<List<object>> _groupItems = new List<List<object>>();
		readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();
		readonly Dictionary<object, (DataTemplate template, TItem cell)> _byItem = new Dictionary<object, (DataTemplate, TItem)>(ReferenceEqualityComparer.Instance);
		readonly object _lock = new object();
		bool _valid;

		internal TemplatedItemsList(TView itemsView) => _itemsView = itemsView;

		public int Count
		{
			get
			{
				Realize();
				return _cells.Count;
			}
		}

		public TItem this[int index]
		{
			get
			{
				Realize();
				return _cells[index];
			}
		}

		public IEnumerator<TItem> GetEnumerator()
		{
			Realize();
			return _cells.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public event EventHandler Invalidated;

		public bool IsGroupHeader(TItem cell)
		{
			Realize();
			return _headers.Contains(cell);
		}

		/// <summary>The groups (the items of ItemsSource when grouping) or, without grouping, the one list of items.</summary>
		public int GroupCount
		{
			get
			{
				Realize();
				return _groups.Count;
			}
		}

		public Tuple<int, int> GetGroupAndIndexOfItem(object item)
		{
			Realize();
			for (int g = 0; g < _groupItems.Count; g++)
			{
				int index = _groupItems[g].IndexOf(item);
				if (index >= 0)
					return Tuple.Create(g, index);
			}
			return Tuple.Create(-1, -1);
		}

		public int GetGlobalIndexOfItem(object item)
		{
			Realize();
			int offset = 0;
			foreach (List<object> items in _groupItems)
			{
				int index = items.IndexOf(item);
				if (index >= 0)
					return offset + index + (_itemsView.IsGroupingEnabledCore ? 1 : 0);
				offset += items.Count + (_itemsView.IsGroupingEnabledCore ? 1 : 0);
			}
			return -1;
		}

		/// <summary>
		/// Xamarin.Forms returns the group's own templated list of cells here. This stub returns
		/// the group object taken from ItemsSource, or ItemsSource itself when grouping is off.
		/// </summary>
		public object GetGroup(int groupIndex)
		{
			Realize();
			return _groups[groupIndex];
		}

		public IReadOnlyList<object> GetItems(int groupIndex)
		{
			Realize();
			return _groupItems[groupIndex];
		}

		public TItem GetCell(int groupIndex, int inGroupIndex)
		{
			Realize();
			object item = _groupItems[groupIndex][inGroupIndex];
			return _byItem.TryGetValue(item ?? NullItem, out var entry) ? entry.cell : null;
		}

		internal void Invalidate()
		{
			lock (_lock)
				_valid = false;
			Invalidated?.Invoke(this, EventArgs.Empty);
		}

		static readonly object NullItem = new object();

		void Realize()
		{
			lock (_lock)
			{
				if (_valid)
					return;
				_valid = true;
				foreach (INotifyCollectionChanged observed in _observed)
					observed.CollectionChanged -= OnCollectionChanged;
				_observed.Clear();
				_groups.Clear();
				_groupItems.Clear();
				_headers.Clear();
				var previous = new Dictionary<object, (DataTemplate template, TItem cell)>(_byItem, ReferenceEqualityComparer.Instance);
				_byItem.Clear();
				var cells = new List<TItem>();

				IEnumerable source = _itemsView.ItemsSource;
				if (source is INotifyCollectionChanged incc)
					Observe(incc);
				if (source != null)
				{
					if (_itemsView.IsGroupingEnabledCore)
					{
						foreach (object group in source)
						{
							_groups.Add(group);
							TItem header = _itemsView.CreateGroupHeader(group);
							_headers.Add(header);
							cells.Add(header);
							var items = new List<object>();
							if (group is INotifyCollectionChanged groupIncc)
								Observe(groupIncc);
							if (group is IEnumerable groupItems)
								foreach (object item in groupItems)
								{
									items.Add(item);
									cells.Add(MakeCell(item, previous));
								}
							_groupItems.Add(items);
						}
					}
					else
					{
						var items = source.Cast<object>().ToList();
						_groups.Add(source);
						_groupItems.Add(items);
						foreach (object item in items)
							cells.Add(MakeCell(item, previous));
					}
				}

				var kept = new HashSet<TItem>(cells);
				foreach (TItem cell in _cells)
					if (!kept.Contains(cell))
						_itemsView.UnhookCell(cell);
				_cells.Clear();
				_cells.AddRange(cells);
				for (int i = 0; i < _cells.Count; i++)
					_itemsView.SetupCell(_cells[i], i);
			}
		}

		TItem MakeCell(object item, Dictionary<object, (DataTemplate template, TItem cell)> previous)
		{
			DataTemplate template = _itemsView.ItemTemplate;
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, _itemsView);
			object key = item ?? NullItem;
			if (!_byItem.ContainsKey(key) && previous.TryGetValue(key, out var old) && ReferenceEquals(old.template, template) && template != null)
			{
				previous.Remove(key);
				_byItem[key] = old;
				return old.cell;
			}
			TItem cell = template != null ? (TItem)template.CreateContent() : _itemsView.CreateDefaultCell(item);
			cell.BindingContext = item;
			if (!_byItem.ContainsKey(key))
				_byItem[key] = (template, cell);
			return cell;
		}

		void Observe(INotifyCollectionChanged incc)
		{
			incc.CollectionChanged += OnCollectionChanged;
			_observed.Add(incc);
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Invalidate();
	}
}

namespace Xamarin.Forms
{
	public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<>), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).TemplatedItems.Invalidate());

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<>), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).TemplatedItems.Invalidate());

		internal ItemsView()
		{
			TemplatedItems = new TemplatedItemsList<ItemsView<TVisual>, TVisual>(this);
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate
		{
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		/// <summary>The realized cells, see <see cref="TemplatedItemsList{TView, TItem}"/>.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TemplatedItemsList<ItemsView<TVisual>, TVisual> TemplatedItems { get; }

		internal virtual bool IsGroupingEnabledCore => false;

		protected abstract TVisual CreateDefault(object item);

		protected virtual void SetupContent(TVisual content, int index)
		{
		}

		protected virtual void UnhookContent(TVisual content)
		{
		}

		internal TVisual CreateDefaultCell(object item) => CreateDefault(item);

		internal virtual TVisual CreateGroupHeader(object group) => CreateDefault(group);

		internal void SetupCell(TVisual content, int index) => SetupContent(content, index);

		internal void UnhookCell(TVisual content) => UnhookContent(content);
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
		{
			SelectedItem = selectedItem;
			SelectedItemIndex = selectedItemIndex;
		}

		public object SelectedItem { get; }

		public int SelectedItemIndex { get; }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public ItemTappedEventArgs(object group, object item, int itemIndex)
		{
			Group = group;
			Item = item;
			ItemIndex = itemIndex;
		}

		public object Group { get; }

		public object Item { get; }

		public int ItemIndex { get; }
	}

	public sealed class ItemVisibilityEventArgs : EventArgs
	{
		public ItemVisibilityEventArgs(object item, int itemIndex)
		{
			Item = item;
			ItemIndex = itemIndex;
		}

		public object Item { get; }

		public int ItemIndex { get; }
	}

	public class ScrollToRequestedEventArgs : EventArgs
	{
		internal ScrollToRequestedEventArgs(object item, object group, ScrollToPosition position, bool shouldAnimate)
		{
			Item = item;
			Group = group;
			Position = position;
			ShouldAnimate = shouldAnimate;
		}

		public object Group { get; }

		public object Item { get; }

		public ScrollToPosition Position { get; }

		public bool ShouldAnimate { get; }
	}

	public partial class ListView : ItemsView<Cell>
	{
		public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);

		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).UpdateHeader());

		public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).UpdateHeader());

		public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).UpdateFooter());

		public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).UpdateFooter());

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var list = (ListView)bindable;
				list.ItemSelected?.Invoke(list, new SelectedItemChangedEventArgs(newValue, newValue == null ? -1 : list.TemplatedItems.GetGlobalIndexOfItem(newValue)));
			});

		public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);

		public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);

		public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);

		public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).TemplatedItems.Invalidate());

		public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
			propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).TemplatedItems.Invalidate());

		public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);

		public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);

		public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.Create(nameof(RefreshControlColor), typeof(Color), typeof(ListView), Color.Default);

		public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

		public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

		BindingBase _groupDisplayBinding;
		BindingBase _groupShortNameBinding;
		Element _headerElement;
		Element _footerElement;

		/// <summary>
		/// The Xamarin.Forms ListView constructor sets VerticalOptions and HorizontalOptions to
		/// FillAndExpand. This stub leaves both at their defaults, unlike the TableView below.
		/// </summary>
		public ListView()
		{
		}

		public ListView([Parameter("CachingStrategy")] ListViewCachingStrategy cachingStrategy) => CachingStrategy = cachingStrategy;

		public ListViewCachingStrategy CachingStrategy { get; }

		public object Footer
		{
			get => GetValue(FooterProperty);
			set => SetValue(FooterProperty, value);
		}

		public DataTemplate FooterTemplate
		{
			get => (DataTemplate)GetValue(FooterTemplateProperty);
			set => SetValue(FooterTemplateProperty, value);
		}

		public BindingBase GroupDisplayBinding
		{
			get => _groupDisplayBinding;
			set
			{
				if (_groupDisplayBinding == value)
					return;
				OnPropertyChanging();
				_groupDisplayBinding = value;
				TemplatedItems.Invalidate();
				OnPropertyChanged();
			}
		}

		public DataTemplate GroupHeaderTemplate
		{
			get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
			set => SetValue(GroupHeaderTemplateProperty, value);
		}

		public BindingBase GroupShortNameBinding
		{
			get => _groupShortNameBinding;
			set
			{
				if (_groupShortNameBinding == value)
					return;
				OnPropertyChanging();
				_groupShortNameBinding = value;
				OnPropertyChanged();
			}
		}

		public bool HasUnevenRows
		{
			get => (bool)GetValue(HasUnevenRowsProperty);
			set => SetValue(HasUnevenRowsProperty, value);
		}

		public object Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}

		public DataTemplate HeaderTemplate
		{
			get => (DataTemplate)GetValue(HeaderTemplateProperty);
			set => SetValue(HeaderTemplateProperty, value);
		}

		public bool IsGroupingEnabled
		{
			get => (bool)GetValue(IsGroupingEnabledProperty);
			set => SetValue(IsGroupingEnabledProperty, value);
		}

		public bool IsPullToRefreshEnabled
		{
			get => (bool)GetValue(IsPullToRefreshEnabledProperty);
			set => SetValue(IsPullToRefreshEnabledProperty, value);
		}

		public bool IsRefreshing
		{
			get => (bool)GetValue(IsRefreshingProperty);
			set => SetValue(IsRefreshingProperty, value);
		}

		public ICommand RefreshCommand
		{
			get => (ICommand)GetValue(RefreshCommandProperty);
			set => SetValue(RefreshCommandProperty, value);
		}

		public Color RefreshControlColor
		{
			get => (Color)GetValue(RefreshControlColorProperty);
			set => SetValue(RefreshControlColorProperty, value);
		}

		public int RowHeight
		{
			get => (int)GetValue(RowHeightProperty);
			set => SetValue(RowHeightProperty, value);
		}

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public ListViewSelectionMode SelectionMode
		{
			get => (ListViewSelectionMode)GetValue(SelectionModeProperty);
			set => SetValue(SelectionModeProperty, value);
		}

		public Color SeparatorColor
		{
			get => (Color)GetValue(SeparatorColorProperty);
			set => SetValue(SeparatorColorProperty, value);
		}

		public SeparatorVisibility SeparatorVisibility
		{
			get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
			set => SetValue(SeparatorVisibilityProperty, value);
		}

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

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Element HeaderElement => _headerElement;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Element FooterElement => _footerElement;

		internal override bool IsGroupingEnabledCore => IsGroupingEnabled;

		bool RefreshAllowed => IsPullToRefreshEnabled && (RefreshCommand?.CanExecute(null) ?? true);

		public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

		public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;

		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

		public event EventHandler<ItemTappedEventArgs> ItemTapped;

		public event EventHandler Refreshing;

		public event EventHandler<ScrolledEventArgs> Scrolled;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

		/// <summary>A pull to refresh: sets IsRefreshing, raises Refreshing and runs RefreshCommand, when pull to refresh is enabled.</summary>
		public void BeginRefresh()
		{
			if (!RefreshAllowed)
				return;
			SetValueCore(IsRefreshingProperty, true);
			Refreshing?.Invoke(this, EventArgs.Empty);
			RefreshCommand?.Execute(null);
		}

		public void EndRefresh() => SetValueCore(IsRefreshingProperty, false);

		public void ScrollTo(object item, ScrollToPosition position, bool animated)
		{
			// Xamarin.Forms keeps a scroll asked for before the platform is enabled and sends it
			// later. This stub raises ScrollToRequested at once, so a request made before any
			// handler is attached is lost.
			if (IsGroupingEnabled)
				throw new InvalidOperationException("Grouping requires a group to be specified.");
			ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, null, position, animated));
		}

		public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
		{
			if (!IsGroupingEnabled)
				throw new InvalidOperationException("Grouping must be enabled for this overload.");
			ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, group, position, animated));
		}

		/// <summary>A tap on the row <paramref name="inGroupIndex"/> of group <paramref name="groupIndex"/>: sets SelectedItem (raising ItemSelected
		/// when it changes), taps the cell (Cell.Tapped, a TextCell's Command) and raises ItemTapped.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void NotifyRowTapped(int groupIndex, int inGroupIndex, Cell cell = null)
		{
			cell = cell ?? TemplatedItems.GetCell(groupIndex, inGroupIndex);
			object item = cell != null ? cell.BindingContext : TemplatedItems.GetItems(groupIndex)[inGroupIndex];
			// Xamarin.Forms adds SetValueFlags.RaiseOnEqual when a different row is tapped, so
			// ItemSelected fires again for an equal item in another row. This stub does not pass
			// that flag.
			if (SelectionMode != ListViewSelectionMode.None)
				SetValueCore(SelectedItemProperty, item, SetValueFlags.ClearOneWayBindings | SetValueFlags.ClearDynamicResource);
			cell?.OnTapped();
			object group = IsGroupingEnabled ? TemplatedItems.GetGroup(groupIndex) : null;
			ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, TemplatedItems.GetGlobalIndexOfItem(item)));
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void NotifyRowTapped(int index, Cell cell = null)
		{
			if (IsGroupingEnabled)
			{
				int leftOver = index;
				for (int group = 0; group < TemplatedItems.GroupCount; group++)
				{
					int count = TemplatedItems.GetItems(group).Count + 1;
					if (leftOver < count)
					{
						NotifyRowTapped(group, leftOver - 1, cell);
						return;
					}
					leftOver -= count;
				}
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			NotifyRowTapped(0, index, cell);
		}

		/// <summary>A tap on the row showing <paramref name="item"/> (see <see cref="NotifyRowTapped(int, int, Cell)"/>).</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void NotifyItemTapped(object item)
		{
			Tuple<int, int> position = TemplatedItems.GetGroupAndIndexOfItem(item);
			if (position.Item1 < 0)
				throw new ArgumentException("The item is not in the list.", nameof(item));
			NotifyRowTapped(position.Item1, position.Item2);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCellAppearing(Cell cell)
		{
			ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext)));
			cell.SendAppearing();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCellDisappearing(Cell cell)
		{
			ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(cell.BindingContext, TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext)));
			cell.SendDisappearing();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendScrolled(ScrolledEventArgs args) => Scrolled?.Invoke(this, args);

		protected override Cell CreateDefault(object item)
		{
			string text = null;
			if (item != null)
				text = item.ToString();
			return new TextCell { Text = text };
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (_headerElement != null && Header is Element)
				SetInheritedBindingContext(_headerElement, BindingContext);
			if (_footerElement != null && Footer is Element)
				SetInheritedBindingContext(_footerElement, BindingContext);
		}

		protected override void SetupContent(Cell content, int index) => content.Parent = this;

		protected override void UnhookContent(Cell content)
		{
			if (content.RealParent == this)
				content.Parent = null;
		}

		internal override Cell CreateGroupHeader(object group)
		{
			DataTemplate template = GroupHeaderTemplate;
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(group, this);
			Cell header;
			if (template != null)
			{
				header = (Cell)template.CreateContent();
			}
			else if (GroupDisplayBinding != null)
			{
				var textCell = new TextCell();
				textCell.SetBinding(TextCell.TextProperty, GroupDisplayBinding.Clone());
				header = textCell;
			}
			else
			{
				header = CreateDefault(group);
			}
			header.BindingContext = group;
			return header;
		}

		void UpdateHeader() => SetHeaderOrFooter(ref _headerElement, Header, HeaderTemplate);

		void UpdateFooter() => SetHeaderOrFooter(ref _footerElement, Footer, FooterTemplate);

		void SetHeaderOrFooter(ref Element element, object value, DataTemplate template)
		{
			if (element != null)
				RemoveLogicalChild(element);
			element = null;
			if (value == null)
				return;
			if (template != null)
			{
				if (template is DataTemplateSelector selector)
					template = selector.SelectTemplate(value, this);
				element = (Element)template.CreateContent();
				element.BindingContext = value;
			}
			else if (value is Element valueElement)
			{
				element = valueElement;
			}
			else
			{
				element = new Label { Text = value.ToString() };
			}
			AddLogicalChild(element);
		}
	}

	[ContentProperty(nameof(Root))]
	public class TableView : View
	{
		public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(TableView), -1);

		public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(TableView), false);

		TableRoot _root;
		TableIntent _intent = TableIntent.Data;

		public TableView() : this(null)
		{
		}

		public TableView(TableRoot root)
		{
			VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
			Root = root ?? new TableRoot();
		}

		public bool HasUnevenRows
		{
			get => (bool)GetValue(HasUnevenRowsProperty);
			set => SetValue(HasUnevenRowsProperty, value);
		}

		public TableIntent Intent
		{
			get => _intent;
			set
			{
				if (_intent == value)
					return;
				OnPropertyChanging();
				_intent = value;
				OnPropertyChanged();
			}
		}

		public TableRoot Root
		{
			get => _root;
			set
			{
				if (_root != null)
					_root.ModelChanged -= OnModelChanged;
				_root = value;
				if (_root != null)
				{
					_root.ModelChanged += OnModelChanged;
					SetInheritedBindingContext(_root, BindingContext);
				}
				OnModelChanged(this, EventArgs.Empty);
			}
		}

		public int RowHeight
		{
			get => (int)GetValue(RowHeightProperty);
			set => SetValue(RowHeightProperty, value);
		}

		public event EventHandler ModelChanged;

		/// <summary>A tap on one of the table's cells (Cell.Tapped, a TextCell's Command).</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCellTapped(Cell cell)
		{
			if (cell.RealParent != this)
				throw new ArgumentException("The cell is not in this table.", nameof(cell));
			cell.OnTapped();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (Root != null)
				SetInheritedBindingContext(Root, BindingContext);
		}

		void OnModelChanged(object sender, EventArgs e)
		{
			if (Root != null)
				foreach (TableSection section in Root)
					foreach (Cell cell in section)
						if (cell.RealParent != this)
							cell.Parent = this;
			ModelChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public abstract class TableSectionBase : BindableObject
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase), null);

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TableSectionBase), Color.Default);

		protected TableSectionBase()
		{
		}

		protected TableSectionBase(string title)
		{
			Title = title ?? throw new ArgumentNullException(nameof(title));
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}
	}

	public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
	{
		readonly ObservableCollection<T> _children = new ObservableCollection<T>();

		protected TableSectionBase()
		{
			_children.CollectionChanged += OnChildrenChanged;
		}

		protected TableSectionBase(string title) : base(title)
		{
			_children.CollectionChanged += OnChildrenChanged;
		}

		public void Add(T item) => _children.Add(item);

		public void Add(IEnumerable<T> items)
		{
			foreach (T item in items)
				_children.Add(item);
		}

		public void Clear() => _children.Clear();

		public bool Contains(T item) => _children.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);

		public int Count => _children.Count;

		bool ICollection<T>.IsReadOnly => false;

		public bool Remove(T item) => _children.Remove(item);

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public IEnumerator<T> GetEnumerator() => _children.GetEnumerator();

		public int IndexOf(T item) => _children.IndexOf(item);

		public void Insert(int index, T item) => _children.Insert(index, item);

		public T this[int index]
		{
			get => _children[index];
			set => _children[index] = value;
		}

		public void RemoveAt(int index) => _children.RemoveAt(index);

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		internal event EventHandler ModelChanged;

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (T child in _children)
				SetInheritedBindingContext(child, BindingContext);
		}

		void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (T item in e.NewItems)
				{
					SetInheritedBindingContext(item, BindingContext);
					if (item is TableSectionBase<Cell> section)
						section.ModelChanged += OnChildModelChanged;
				}
			if (e.OldItems != null)
				foreach (T item in e.OldItems)
					if (item is TableSectionBase<Cell> section)
						section.ModelChanged -= OnChildModelChanged;
			CollectionChanged?.Invoke(this, e);
			ModelChanged?.Invoke(this, EventArgs.Empty);
		}

		void OnChildModelChanged(object sender, EventArgs e) => ModelChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class TableSection : TableSectionBase<Cell>
	{
		public TableSection()
		{
		}

		public TableSection(string title) : base(title)
		{
		}
	}

	public sealed class TableRoot : TableSectionBase<TableSection>
	{
		public TableRoot()
		{
		}

		public TableRoot(string title) : base(title)
		{
		}
	}
}
