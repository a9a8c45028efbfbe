// Stands in for Xamarin.Forms: MultiPage<T> and TabbedPage (children, current page with appearing and disappearing).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	[ContentProperty(nameof(Children))]
	public abstract class MultiPage<T> : Page, IPageContainer<T> where T : Page
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(MultiPage<>), null,
			propertyChanged: (bindable, oldValue, newValue) => ((MultiPage<T>)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(MultiPage<>), null,
			propertyChanged: (bindable, oldValue, newValue) => ((MultiPage<T>)bindable).ResetItems());

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MultiPage<>), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var page = (MultiPage<T>)bindable;
				T match = page.ItemsSource == null ? newValue as T : page.Children.FirstOrDefault(c => Equals(c.BindingContext, newValue));
				if (match != null)
					page.CurrentPage = match;
			});

		readonly ElementCollection<T> _children;
		T _current;

		protected MultiPage()
		{
			_children = new ElementCollection<T>(InternalChildren);
			InternalChildren.CollectionChanged += OnChildrenChanged;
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

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public T CurrentPage
		{
			get => _current;
			set
			{
				if (_current == value)
					return;
				T previousPage = _current;
				bool shown = HasAppeared;
				OnPropertyChanging();
				if (shown)
					previousPage?.SendDisappearing();
				_current = value;
				OnPropertyChanged();
				SetValueCore(SelectedItemProperty, ItemsSource == null ? _current : _current?.BindingContext, Internals.SetValueFlags.None, SetValuePrivateFlags.Default);
				OnCurrentPageChanged();
				if (shown)
					_current?.SendAppearing();
			}
		}

		public IList<T> Children => _children;

		public event EventHandler CurrentPageChanged;

		public event NotifyCollectionChangedEventHandler PagesChanged;

		protected abstract T CreateDefault(object item);

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
				return true;
			return base.OnBackButtonPressed();
		}

		protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

		protected virtual void OnPagesChanged(NotifyCollectionChangedEventArgs e) => PagesChanged?.Invoke(this, e);

		T Page(object item)
		{
			DataTemplate template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
			var page = template == null ? CreateDefault(item) : (T)template.CreateContent();
			page.BindingContext = item;
			return page;
		}

		void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
		{
			if (oldItems is INotifyCollectionChanged oldIncc)
				oldIncc.CollectionChanged -= OnItemsCollectionChanged;
			if (newItems is INotifyCollectionChanged newIncc)
				newIncc.CollectionChanged += OnItemsCollectionChanged;
			ResetItems();
		}

		void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

		/// <summary>
		/// Every change to the items collection clears all child pages and builds new ones from the
		/// template, so existing page objects are replaced and the current page falls back to the
		/// first new child; Xamarin.Forms instead keeps templated children in step with the items
		/// source one added or removed item at a time.
		/// </summary>
		void ResetItems()
		{
			if (ItemsSource == null)
				return;
			InternalChildren.Clear();
			foreach (object item in ItemsSource)
				InternalChildren.Add(Page(item));
		}

		void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (CurrentPage == null || !InternalChildren.Contains(CurrentPage))
				CurrentPage = Children.FirstOrDefault();
			OnPagesChanged(e);
		}
	}

	public partial class TabbedPage : MultiPage<Page>
	{
		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);

		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);

		public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), default(Color));

		public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), default(Color));

		public Color BarBackgroundColor
		{
			get => (Color)GetValue(BarBackgroundColorProperty);
			set => SetValue(BarBackgroundColorProperty, value);
		}

		public Color BarTextColor
		{
			get => (Color)GetValue(BarTextColorProperty);
			set => SetValue(BarTextColorProperty, value);
		}

		public Color UnselectedTabColor
		{
			get => (Color)GetValue(UnselectedTabColorProperty);
			set => SetValue(UnselectedTabColorProperty, value);
		}

		public Color SelectedTabColor
		{
			get => (Color)GetValue(SelectedTabColorProperty);
			set => SetValue(SelectedTabColorProperty, value);
		}

		protected override Page CreateDefault(object item)
		{
			var page = new Page();
			if (item != null)
				page.Title = item.ToString();
			return page;
		}
	}
}
