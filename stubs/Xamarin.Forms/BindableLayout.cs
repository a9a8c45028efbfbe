// Stands in for Xamarin.Forms: BindableLayout (a layout's children made from an items source and a template, kept in step with it).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
	public static class BindableLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), default(IEnumerable),
			propertyChanged: (b, o, n) => GetController(b).ItemsSource = (IEnumerable)n);

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), default(DataTemplate),
			propertyChanged: (b, o, n) => GetController(b).Reset());

		public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), default(DataTemplateSelector),
			propertyChanged: (b, o, n) => GetController(b).Reset());

		public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
			propertyChanged: (b, o, n) => GetController(b).Reset());

		static readonly BindableProperty BindableLayoutControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(Controller), typeof(Layout<View>), default(Controller),
			defaultValueCreator: b => new Controller((Layout<View>)b));

		public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);

		public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);

		public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

		public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);

		public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);

		public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);

		public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

		public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);

		static Controller GetController(BindableObject b) => (Controller)b.GetValue(BindableLayoutControllerProperty);

		sealed class Controller
		{
			readonly Layout<View> _layout;
			IEnumerable _itemsSource;

			public Controller(Layout<View> layout) => _layout = layout;

			public IEnumerable ItemsSource
			{
				set
				{
					if (_itemsSource is INotifyCollectionChanged oldIncc)
						oldIncc.CollectionChanged -= OnCollectionChanged;
					_itemsSource = value;
					if (_itemsSource is INotifyCollectionChanged newIncc)
						newIncc.CollectionChanged += OnCollectionChanged;
					Reset();
				}
			}

			void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Reset();

			/// <summary>
			/// Each change of the items, the template, the selector or the empty view clears every
			/// child and builds them again, unlike Xamarin.Forms, which applies a collection change
			/// item by item. Views of items that did not change are made anew.
			/// </summary>
			public void Reset()
			{
				_layout.Children.Clear();
				if (_itemsSource == null)
					return;
				bool any = false;
				foreach (object item in _itemsSource)
				{
					any = true;
					_layout.Children.Add(CreateItemView(item));
				}
				if (!any && GetEmptyView(_layout) is object empty)
					_layout.Children.Add(empty as View ?? new Label { Text = empty.ToString(), HorizontalTextAlignment = TextAlignment.Center });
			}

			View CreateItemView(object item)
			{
				DataTemplate template = GetItemTemplate(_layout) ?? GetItemTemplateSelector(_layout);
				if (template is DataTemplateSelector selector)
					template = selector.SelectTemplate(item, _layout);
				View view = template?.CreateContent() as View ?? new Label { Text = item?.ToString(), HorizontalTextAlignment = TextAlignment.Center };
				view.BindingContext = item;
				return view;
			}
		}
	}
}
