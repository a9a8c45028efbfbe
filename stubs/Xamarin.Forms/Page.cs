// Stands in for Xamarin.Forms: Page (appearing, back button, toolbar items, alerts sent through MessagingCenter), ContentPage and the alert arguments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	public class AlertArguments
	{
		public AlertArguments(string title, string message, string accept, string cancel)
		{
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
			Result = new TaskCompletionSource<bool>();
		}

		public string Accept { get; private set; }

		public string Cancel { get; private set; }

		public string Message { get; private set; }

		public string Title { get; private set; }

		public FlowDirection FlowDirection { get; set; }

		public TaskCompletionSource<bool> Result { get; }

		public void SetResult(bool result) => Result.TrySetResult(result);
	}

	public class ActionSheetArguments
	{
		public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
		{
			Title = title;
			Cancel = cancel;
			Destruction = destruction;
			Buttons = buttons?.Where(c => c != null);
			Result = new TaskCompletionSource<string>();
		}

		public IEnumerable<string> Buttons { get; private set; }

		public string Cancel { get; private set; }

		public string Destruction { get; private set; }

		public TaskCompletionSource<string> Result { get; }

		public string Title { get; private set; }

		public FlowDirection FlowDirection { get; set; }

		public void SetResult(string result) => Result.TrySetResult(result);
	}

	public class PromptArguments
	{
		public PromptArguments(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
		{
			Title = title;
			Message = message;
			Accept = accept;
			Cancel = cancel;
			Placeholder = placeholder;
			InitialValue = initialValue;
			MaxLength = maxLength;
			Keyboard = keyboard ?? Keyboard.Default;
			Result = new TaskCompletionSource<string>();
		}

		public string Title { get; }

		public string Message { get; }

		public string Accept { get; }

		public string Cancel { get; }

		public string Placeholder { get; }

		public string InitialValue { get; }

		public int MaxLength { get; }

		public Keyboard Keyboard { get; }

		public TaskCompletionSource<string> Result { get; }

		public void SetResult(string text) => Result.TrySetResult(text);
	}

	/// <summary>An IList&lt;TRestrict&gt; view of an ObservableCollection&lt;TTrack&gt; holding only the TRestrict items.</summary>
	public class ObservableWrapper<TTrack, TRestrict> : IList<TRestrict>, INotifyCollectionChanged where TTrack : Element where TRestrict : TTrack
	{
		readonly ObservableCollection<TTrack> _list;

		public ObservableWrapper(ObservableCollection<TTrack> list)
		{
			_list = list ?? throw new ArgumentNullException(nameof(list));
			// Changes are passed on as the inner list raised them, with its indexes and with items
			// of every type. Xamarin.Forms drops changes to items that are not TRestrict and
			// rewrites indexes to positions among the TRestrict items.
			list.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
		}

		public bool IsReadOnly { get; internal set; }

		public void Add(TRestrict item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (IsReadOnly)
				throw new NotSupportedException("The collection is read-only.");
			if (_list.Contains(item))
				return;
			_list.Add(item);
		}

		public void Clear()
		{
			if (IsReadOnly)
				throw new NotSupportedException("The collection is read-only.");
			foreach (TRestrict item in _list.OfType<TRestrict>().ToArray())
				_list.Remove(item);
		}

		public bool Contains(TRestrict item) => _list.Contains(item);

		public void CopyTo(TRestrict[] array, int destIndex) => _list.OfType<TRestrict>().ToList().CopyTo(array, destIndex);

		public int Count => _list.OfType<TRestrict>().Count();

		public bool Remove(TRestrict item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (IsReadOnly)
				throw new NotSupportedException("The collection is read-only.");
			return _list.Remove(item);
		}

		public IEnumerator<TRestrict> GetEnumerator() => _list.OfType<TRestrict>().GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public TRestrict this[int index]
		{
			get => _list.OfType<TRestrict>().ElementAt(index);
			set
			{
				int realIndex = ToInnerIndex(index);
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				_list[realIndex] = value;
			}
		}

		public int IndexOf(TRestrict value) => _list.OfType<TRestrict>().ToList().IndexOf(value);

		public void Insert(int index, TRestrict item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (IsReadOnly)
				throw new NotSupportedException("The collection is read-only.");
			_list.Insert(index >= Count ? _list.Count : ToInnerIndex(index), item);
		}

		public void RemoveAt(int index)
		{
			if (IsReadOnly)
				throw new NotSupportedException("The collection is read-only");
			_list.RemoveAt(ToInnerIndex(index));
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		int ToInnerIndex(int outterIndex)
		{
			int outerIndex = 0;
			for (int innerIndex = 0; innerIndex < _list.Count; innerIndex++)
			{
				if (_list[innerIndex] is TRestrict)
				{
					if (outerIndex == outterIndex)
						return innerIndex;
					outerIndex++;
				}
			}
			throw new ArgumentOutOfRangeException(nameof(outterIndex));
		}
	}
}

namespace Xamarin.Forms
{
	public class ElementCollection<T> : ObservableWrapper<Element, T> where T : Element
	{
		public ElementCollection(ObservableCollection<Element> list) : base(list)
		{
		}
	}

	public class BackButtonPressedEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}

	public partial class Page : VisualElement, IPageController
	{
		public const string BusySetSignalName = "Xamarin.BusySet";

		public const string AlertSignalName = "Xamarin.SendAlert";

		public const string PromptSignalName = "Xamarin.SendPrompt";

		public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

		public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), default(ImageSource));

		[Obsolete("BackgroundImageProperty is obsolete as of 4.0.0. Please use BackgroundImageSourceProperty instead.")]
		public static readonly BindableProperty BackgroundImageProperty = BackgroundImageSourceProperty;

		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false,
			propertyChanged: (bo, o, n) => ((Page)bo).OnPageBusyChanged());

		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);

		public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), default(ImageSource));

		[Obsolete("IconProperty is obsolete as of 4.0.0. Please use IconImageSourceProperty instead.")]
		public static readonly BindableProperty IconProperty = IconImageSourceProperty;

		readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
		bool _hasAppeared;

		public Page()
		{
			var internalChildren = new ObservableCollection<Element>();
			internalChildren.CollectionChanged += InternalChildrenOnCollectionChanged;
			InternalChildren = internalChildren;
			_toolbarItems.CollectionChanged += OnToolbarItemsCollectionChanged;
		}

		public ImageSource BackgroundImageSource
		{
			get => (ImageSource)GetValue(BackgroundImageSourceProperty);
			set => SetValue(BackgroundImageSourceProperty, value);
		}

		[Obsolete("BackgroundImage is obsolete as of 4.0.0. Please use BackgroundImageSource instead.")]
		public string BackgroundImage
		{
			get => (GetValue(BackgroundImageSourceProperty) as FileImageSource)?.File;
			set => SetValue(BackgroundImageSourceProperty, value == null ? null : (FileImageSource)value);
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

		public bool IsBusy
		{
			get => (bool)GetValue(IsBusyProperty);
			set => SetValue(IsBusyProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public IList<ToolbarItem> ToolbarItems => _toolbarItems;

		/// <summary>
		/// A plain auto-property here, so setting it starts no layout. In Xamarin.Forms, a changed
		/// value forces a layout.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Rectangle ContainerArea { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IgnoresContainerArea { get; set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ObservableCollection<Element> InternalChildren { get; }

		/// <summary>True between SendAppearing and SendDisappearing.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool HasAppeared => _hasAppeared;

		public event EventHandler LayoutChanged;

		public event EventHandler Appearing;

		public event EventHandler Disappearing;

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
			DisplayActionSheet(title, cancel, destruction, FlowDirection.MatchParent, buttons);

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
		{
			var args = new ActionSheetArguments(title, cancel, destruction, buttons) { FlowDirection = flowDirection };
			MessagingCenter.Send(this, ActionSheetSignalName, args);
			return args.Result.Task;
		}

		public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel, FlowDirection.MatchParent);

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => DisplayAlert(title, message, accept, cancel, FlowDirection.MatchParent);

		public Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection) => DisplayAlert(title, message, null, cancel, flowDirection);

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
		{
			if (string.IsNullOrEmpty(cancel))
				throw new ArgumentNullException(nameof(cancel));
			var args = new AlertArguments(title, message, accept, cancel) { FlowDirection = flowDirection };
			MessagingCenter.Send(this, AlertSignalName, args);
			return args.Result.Task;
		}

		public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
		{
			var args = new PromptArguments(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
			MessagingCenter.Send(this, PromptSignalName, args);
			return args.Result.Task;
		}

		/// <summary>
		/// Does nothing in this stub. In Xamarin.Forms, it reallocates the page's current size,
		/// which lays the children out again.
		/// </summary>
		public void ForceLayout()
		{
		}

		public bool SendBackButtonPressed() => OnBackButtonPressed();

		/// <summary>
		/// Empty here, so a page places none of its children. The Xamarin.Forms default lays each
		/// child out in the given area, or in ContainerArea once that has been set.
		/// </summary>
		protected virtual void LayoutChildren(double x, double y, double width, double height)
		{
		}

		protected virtual void OnAppearing()
		{
		}

		protected virtual bool OnBackButtonPressed()
		{
			if (!(RealParent is Application application) || this == application.MainPage)
				return false;
			bool canceled = false;
			EventHandler handler = (sender, args) => { canceled = true; };
			application.PopCanceled += handler;
			Navigation.PopModalAsync().ContinueWith(t => { throw t.Exception; }, default, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
			application.PopCanceled -= handler;
			return !canceled;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (ToolbarItem toolbarItem in ToolbarItems)
				SetInheritedBindingContext(toolbarItem, BindingContext);
		}

		protected override void OnChildMeasureInvalidated(object sender, EventArgs e) => InvalidateMeasure();

		protected virtual void OnDisappearing()
		{
		}

		/// <summary>
		/// Any parent is accepted in this stub. Xamarin.Forms throws InvalidOperationException when
		/// the new parent is neither a Page nor the Application, nor a Shell item where Shell
		/// exists.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			UpdateChildrenLayout();
		}

		/// <summary>
		/// Padding is not applied here, and LayoutChanged fires on every call. Xamarin.Forms passes
		/// the area inside Padding and raises LayoutChanged only when a child's bounds actually
		/// changed.
		/// </summary>
		protected void UpdateChildrenLayout()
		{
			LayoutChildren(0, 0, Width, Height);
			LayoutChanged?.Invoke(this, EventArgs.Empty);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendAppearing()
		{
			if (_hasAppeared)
				return;
			_hasAppeared = true;
			if (IsBusy)
				MessagingCenter.Send(this, BusySetSignalName, true);
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
			(this as IPageContainer<Page>)?.CurrentPage?.SendAppearing();
			FindApplication()?.OnPageAppearing(this);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendDisappearing()
		{
			if (!_hasAppeared)
				return;
			_hasAppeared = false;
			if (IsBusy)
				MessagingCenter.Send(this, BusySetSignalName, false);
			(this as IPageContainer<Page>)?.CurrentPage?.SendDisappearing();
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
			FindApplication()?.OnPageDisappearing(this);
		}

		Application FindApplication()
		{
			Element element = this;
			while (element.RealParent != null)
				element = element.RealParent;
			return element as Application;
		}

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
		}

		void OnPageBusyChanged()
		{
			if (_hasAppeared)
				MessagingCenter.Send(this, BusySetSignalName, IsBusy);
		}

		void OnToolbarItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			if (args.OldItems != null)
				foreach (ToolbarItem item in args.OldItems)
					item.Parent = null;
			if (args.NewItems != null)
				foreach (ToolbarItem item in args.NewItems)
					item.Parent = this;
		}
	}

	public interface IPageController
	{
		ObservableCollection<Element> InternalChildren { get; }

		void SendAppearing();

		void SendDisappearing();
	}

	public class TemplatedPage : Page
	{
	}

	[ContentProperty(nameof(Content))]
	public class ContentPage : TemplatedPage
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var page = (ContentPage)bindable;
				if (oldValue is View oldView)
					page.InternalChildren.Remove(oldView);
				if (newValue is View newView)
					page.InternalChildren.Add(newView);
			});

		public View Content
		{
			get => (View)GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}
	}
}
