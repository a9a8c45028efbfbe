// Stands in for Xamarin.Forms: NavigationPage (a real push/pop stack with appearing and disappearing) and its attached properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public partial class NavigationPage : Page, IPageContainer<Page>
	{
		public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);

		public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);

		public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);

		[Obsolete("TintProperty is obsolete as of version 1.2.0. Please use BarBackgroundColorProperty and BarTextColorProperty to change NavigationPage bar color properties.")]
		public static readonly BindableProperty TintProperty = BindableProperty.Create("Tint", typeof(Color), typeof(NavigationPage), Color.Default);

		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);

		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

		public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), default(ImageSource));

		[Obsolete("TitleIconProperty is obsolete as of 4.0.0. Please use TitleIconImageSourceProperty instead.")]
		public static readonly BindableProperty TitleIconProperty = TitleIconImageSourceProperty;

		public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);

		public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is View oldView)
					oldView.Parent = null;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (newValue is View newView && bindable is Page page)
					newView.Parent = page;
			});

		static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly("CurrentPage", typeof(Page), typeof(NavigationPage), null);

		public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;

		static readonly BindablePropertyKey RootPagePropertyKey = BindableProperty.CreateReadOnly(nameof(RootPage), typeof(Page), typeof(NavigationPage), null);

		public static readonly BindableProperty RootPageProperty = RootPagePropertyKey.BindableProperty;

		public NavigationPage()
		{
			Navigation = new NavigationImpl(this);
		}

		public NavigationPage(Page root) : this()
		{
			PushPage(root);
		}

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

		[Obsolete("Tint is obsolete as of version 1.2.0. Please use BarBackgroundColor and BarTextColor to change NavigationPage bar color properties.")]
		public Color Tint
		{
			get => (Color)GetValue(TintProperty);
			set => SetValue(TintProperty, value);
		}

		public Page CurrentPage
		{
			get => (Page)GetValue(CurrentPageProperty);
			private set => SetValue(CurrentPagePropertyKey, value);
		}

		public Page RootPage
		{
			get => (Page)GetValue(RootPageProperty);
			private set => SetValue(RootPagePropertyKey, value);
		}

		internal int StackDepth => InternalChildren.Count;

		public event EventHandler<NavigationEventArgs> Popped;

		public event EventHandler<NavigationEventArgs> PoppedToRoot;

		public event EventHandler<NavigationEventArgs> Pushed;

		public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);

		public static bool GetHasBackButton(Page page) => page == null ? throw new ArgumentNullException(nameof(page)) : (bool)page.GetValue(HasBackButtonProperty);

		public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

		[Obsolete("GetTitleIcon is obsolete as of 4.0.0. Please use GetTitleIconImageSource instead.")]
		public static FileImageSource GetTitleIcon(BindableObject bindable) => bindable.GetValue(TitleIconImageSourceProperty) as FileImageSource;

		public static ImageSource GetTitleIconImageSource(BindableObject bindable) => (ImageSource)bindable.GetValue(TitleIconImageSourceProperty);

		public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);

		public static Color GetIconColor(BindableObject bindable) => bindable == null ? Color.Default : (Color)bindable.GetValue(IconColorProperty);

		public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

		public static void SetHasBackButton(Page page, bool value) => (page ?? throw new ArgumentNullException(nameof(page))).SetValue(HasBackButtonProperty, value);

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

		[Obsolete("SetTitleIcon is obsolete as of 4.0.0. Please use SetTitleIconImageSource instead.")]
		public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => bindable.SetValue(TitleIconImageSourceProperty, value);

		public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value) => bindable.SetValue(TitleIconImageSourceProperty, value);

		public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

		public static void SetIconColor(BindableObject bindable, Color value) => bindable.SetValue(IconColorProperty, value);

		public Task<Page> PopAsync() => PopAsync(true);

		/// <summary>
		/// The animated argument is ignored and the pop happens at once, so the returned task is
		/// already complete. In Xamarin.Forms, the pop is handed to the platform renderer and the
		/// task completes after it.
		/// </summary>
		public Task<Page> PopAsync(bool animated) => Task.FromResult(RemovePage(CurrentPage, true));

		public Task PopToRootAsync() => PopToRootAsync(true);

		/// <summary>
		/// The animated argument is ignored and the stack is cut back at once, so the task returned
		/// is already complete. Xamarin.Forms hands the request to the platform renderer and awaits
		/// it first.
		/// </summary>
		public Task PopToRootAsync(bool animated)
		{
			if (StackDepth == 1)
				return Task.CompletedTask;
			Page previous = CurrentPage;
			Page[] removed = InternalChildren.Skip(1).Cast<Page>().ToArray();
			bool shown = HasAppeared;
			if (shown)
				previous.SendDisappearing();
			foreach (Page page in removed)
				InternalChildren.Remove(page);
			CurrentPage = RootPage;
			if (shown)
				RootPage.SendAppearing();
			PoppedToRoot?.Invoke(this, new PoppedToRootEventArgs(RootPage, removed));
			return Task.CompletedTask;
		}

		public Task PushAsync(Page page) => PushAsync(page, true);

		/// <summary>
		/// The animated argument is ignored, and the returned task is already complete once the
		/// page is on the stack and Pushed has fired. Xamarin.Forms completes the task only after
		/// the platform renderer finishes the push.
		/// </summary>
		public Task PushAsync(Page page, bool animated)
		{
			if (InternalChildren.Contains(page))
				return Task.CompletedTask;
			PushPage(page);
			Pushed?.Invoke(this, new NavigationEventArgs(page));
			return Task.CompletedTask;
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage.SendBackButtonPressed())
				return true;
			if (StackDepth > 1)
			{
				PopAsync();
				return true;
			}
			return base.OnBackButtonPressed();
		}

		void PushPage(Page page)
		{
			Page previous = CurrentPage;
			bool shown = HasAppeared;
			if (shown)
				previous?.SendDisappearing();
			InternalChildren.Add(page);
			if (InternalChildren[0] == page)
				RootPage = page;
			// A page that pushed another while it had no navigation gets it pushed as it is added: that one stays on top.
			if (InternalChildren.Last() != page)
				return;
			CurrentPage = page;
			if (shown)
				page.SendAppearing();
		}

		Page RemovePage(Page page, bool pop)
		{
			if (StackDepth == 1)
				return null;
			if (page == CurrentPage)
			{
				bool shown = HasAppeared;
				if (shown)
					page.SendDisappearing();
				InternalChildren.Remove(page);
				CurrentPage = (Page)InternalChildren.Last();
				if (shown)
					CurrentPage.SendAppearing();
				if (pop)
					Popped?.Invoke(this, new NavigationEventArgs(page));
				return page;
			}
			InternalChildren.Remove(page);
			if (RootPage == page)
				RootPage = (Page)InternalChildren.First();
			return page;
		}

		void InsertPageBefore(Page page, Page before)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (before == null)
				throw new ArgumentNullException(nameof(before));
			if (!InternalChildren.Contains(before))
				throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
			if (InternalChildren.Contains(page))
				throw new ArgumentException("Cannot insert page which is already in the navigation stack");
			int index = InternalChildren.IndexOf(before);
			InternalChildren.Insert(index, page);
			if (index == 0)
				RootPage = page;
		}

		void RemovePage(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (page == CurrentPage && CurrentPage == RootPage)
				throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
			if (page == CurrentPage)
			{
				Internals.Log.Warning("NavigationPage", "RemovePage called for CurrentPage object. This can result in undesired behavior, consider calling PopAsync instead.");
				PopAsync();
				return;
			}
			if (!InternalChildren.Contains(page))
				throw new ArgumentException("Page to remove must be contained on this Navigation Page");
			RemovePage(page, false);
		}

		sealed class NavigationImpl : NavigationProxy
		{
			public NavigationImpl(NavigationPage owner) => Owner = owner;

			NavigationPage Owner { get; }

			protected override IReadOnlyList<Page> GetNavigationStack() => Owner.InternalChildren.Cast<Page>().ToList();

			protected override void OnInsertPageBefore(Page page, Page before) => Owner.InsertPageBefore(page, before);

			protected override Task<Page> OnPopAsync(bool animated) => Owner.PopAsync(animated);

			protected override Task OnPopToRootAsync(bool animated) => Owner.PopToRootAsync(animated);

			protected override Task OnPushAsync(Page root, bool animated) => Owner.PushAsync(root, animated);

			protected override void OnRemovePage(Page page) => Owner.RemovePage(page);
		}
	}
}
