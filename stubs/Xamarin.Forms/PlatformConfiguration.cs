// Stands in for Xamarin.Forms: platform-specifics (On<Android>() / On<iOS>() and the common Android and iOS settings), kept as attached properties.
using System;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
	public interface IConfigPlatform
	{
	}

	public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
	}

	public interface IConfigElement<out T> where T : Element
	{
		T Element { get; }
	}

	public interface IElementConfiguration<out TElement> where TElement : Element
	{
		IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
	}

	internal sealed class Configuration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		public Configuration(TElement element) => Element = element;

		public TElement Element { get; }
	}

	public partial class Application : IElementConfiguration<Application>
	{
		/// <summary>
		/// Each call builds a new Configuration around this element, unlike Xamarin.Forms, which
		/// keeps one configuration per platform in a registry on the element and returns that one.
		/// Values still live on the element, so reads and writes behave the same either way.
		/// </summary>
		public IPlatformElementConfiguration<T, Application> On<T>() where T : IConfigPlatform => new Configuration<T, Application>(this);
	}

	public partial class Page : IElementConfiguration<Page>
	{
		public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new Configuration<T, Page>(this);
	}

	public partial class NavigationPage : IElementConfiguration<NavigationPage>
	{
		public new IPlatformElementConfiguration<T, NavigationPage> On<T>() where T : IConfigPlatform => new Configuration<T, NavigationPage>(this);
	}

	public partial class TabbedPage : IElementConfiguration<TabbedPage>
	{
		public new IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : IConfigPlatform => new Configuration<T, TabbedPage>(this);
	}

	public partial class ListView : IElementConfiguration<ListView>
	{
		public IPlatformElementConfiguration<T, ListView> On<T>() where T : IConfigPlatform => new Configuration<T, ListView>(this);
	}

	public partial class Entry : IElementConfiguration<Entry>
	{
		public IPlatformElementConfiguration<T, Entry> On<T>() where T : IConfigPlatform => new Configuration<T, Entry>(this);
	}

	public partial class Button : IElementConfiguration<Button>
	{
		public IPlatformElementConfiguration<T, Button> On<T>() where T : IConfigPlatform => new Configuration<T, Button>(this);
	}
}

namespace Xamarin.Forms.PlatformConfiguration
{
	public sealed class Android : IConfigPlatform
	{
	}

	public sealed class iOS : IConfigPlatform
	{
	}
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
	using FormsElement = Xamarin.Forms;

	public enum WindowSoftInputModeAdjust
	{
		Pan,
		Resize,
		Unspecified
	}

	public enum ToolbarPlacement
	{
		Default,
		Top,
		Bottom
	}

	public enum ImeFlags
	{
		Default = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7,
		ImeMaskAction = 255,
		NoPersonalizedLearning = 16777216,
		NoFullscreen = 33554432,
		NoExtractUi = 268435456,
		NoAccessoryAction = 536870912
	}

	public static class Application
	{
		public static readonly BindableProperty WindowSoftInputModeAdjustProperty = BindableProperty.Create("WindowSoftInputModeAdjust", typeof(WindowSoftInputModeAdjust), typeof(Application), WindowSoftInputModeAdjust.Pan);

		public static WindowSoftInputModeAdjust GetWindowSoftInputModeAdjust(BindableObject element) => (WindowSoftInputModeAdjust)element.GetValue(WindowSoftInputModeAdjustProperty);

		public static void SetWindowSoftInputModeAdjust(BindableObject element, WindowSoftInputModeAdjust value) => element.SetValue(WindowSoftInputModeAdjustProperty, value);

		public static WindowSoftInputModeAdjust GetWindowSoftInputModeAdjust(this IPlatformElementConfiguration<Android, FormsElement.Application> config) => GetWindowSoftInputModeAdjust(config.Element);

		public static IPlatformElementConfiguration<Android, FormsElement.Application> UseWindowSoftInputModeAdjust(this IPlatformElementConfiguration<Android, FormsElement.Application> config, WindowSoftInputModeAdjust value)
		{
			SetWindowSoftInputModeAdjust(config.Element, value);
			return config;
		}
	}

	public static class TabbedPage
	{
		public static readonly BindableProperty IsSwipePagingEnabledProperty = BindableProperty.Create("IsSwipePagingEnabled", typeof(bool), typeof(TabbedPage), true);

		public static readonly BindableProperty IsSmoothScrollEnabledProperty = BindableProperty.Create("IsSmoothScrollEnabled", typeof(bool), typeof(TabbedPage), true);

		/// <summary>
		/// No validateValue is given, so a negative limit is stored here. Xamarin.Forms checks that
		/// the limit is not negative and throws ArgumentException from SetValue.
		/// </summary>
		public static readonly BindableProperty OffscreenPageLimitProperty = BindableProperty.Create("OffscreenPageLimit", typeof(int), typeof(TabbedPage), 3);

		public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.Create("ToolbarPlacement", typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);

		public static readonly BindableProperty BarItemColorProperty = BindableProperty.Create("BarItemColor", typeof(Color), typeof(TabbedPage), Color.Default);

		public static readonly BindableProperty BarSelectedItemColorProperty = BindableProperty.Create("BarSelectedItemColor", typeof(Color), typeof(TabbedPage), Color.Default);

		public static bool GetIsSwipePagingEnabled(BindableObject element) => (bool)element.GetValue(IsSwipePagingEnabledProperty);

		public static void SetIsSwipePagingEnabled(BindableObject element, bool value) => element.SetValue(IsSwipePagingEnabledProperty, value);

		public static bool IsSwipePagingEnabled(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config) => GetIsSwipePagingEnabled(config.Element);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetIsSwipePagingEnabled(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, bool value)
		{
			SetIsSwipePagingEnabled(config.Element, value);
			return config;
		}

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> EnableSwipePaging(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config) => config.SetIsSwipePagingEnabled(true);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> DisableSwipePaging(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config) => config.SetIsSwipePagingEnabled(false);

		public static bool GetIsSmoothScrollEnabled(BindableObject element) => (bool)element.GetValue(IsSmoothScrollEnabledProperty);

		public static void SetIsSmoothScrollEnabled(BindableObject element, bool value) => element.SetValue(IsSmoothScrollEnabledProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetIsSmoothScrollEnabled(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, bool value)
		{
			SetIsSmoothScrollEnabled(config.Element, value);
			return config;
		}

		public static int GetOffscreenPageLimit(BindableObject element) => (int)element.GetValue(OffscreenPageLimitProperty);

		public static void SetOffscreenPageLimit(BindableObject element, int value) => element.SetValue(OffscreenPageLimitProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetOffscreenPageLimit(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, int value)
		{
			SetOffscreenPageLimit(config.Element, value);
			return config;
		}

		public static ToolbarPlacement GetToolbarPlacement(BindableObject element) => (ToolbarPlacement)element.GetValue(ToolbarPlacementProperty);

		public static void SetToolbarPlacement(BindableObject element, ToolbarPlacement value) => element.SetValue(ToolbarPlacementProperty, value);

		public static ToolbarPlacement GetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config) => GetToolbarPlacement(config.Element);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, ToolbarPlacement value)
		{
			SetToolbarPlacement(config.Element, value);
			return config;
		}

		public static Color GetBarItemColor(BindableObject element) => (Color)element.GetValue(BarItemColorProperty);

		public static void SetBarItemColor(BindableObject element, Color value) => element.SetValue(BarItemColorProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetBarItemColor(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, Color value)
		{
			SetBarItemColor(config.Element, value);
			return config;
		}

		public static Color GetBarSelectedItemColor(BindableObject element) => (Color)element.GetValue(BarSelectedItemColorProperty);

		public static void SetBarSelectedItemColor(BindableObject element, Color value) => element.SetValue(BarSelectedItemColorProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetBarSelectedItemColor(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, Color value)
		{
			SetBarSelectedItemColor(config.Element, value);
			return config;
		}
	}

	public static class ListView
	{
		public static readonly BindableProperty IsFastScrollEnabledProperty = BindableProperty.Create("IsFastScrollEnabled", typeof(bool), typeof(ListView), false);

		public static bool GetIsFastScrollEnabled(BindableObject element) => (bool)element.GetValue(IsFastScrollEnabledProperty);

		public static void SetIsFastScrollEnabled(BindableObject element, bool value) => element.SetValue(IsFastScrollEnabledProperty, value);

		public static bool IsFastScrollEnabled(this IPlatformElementConfiguration<Android, FormsElement.ListView> config) => GetIsFastScrollEnabled(config.Element);

		public static IPlatformElementConfiguration<Android, FormsElement.ListView> SetIsFastScrollEnabled(this IPlatformElementConfiguration<Android, FormsElement.ListView> config, bool value)
		{
			SetIsFastScrollEnabled(config.Element, value);
			return config;
		}
	}

	public static class Entry
	{
		public static readonly BindableProperty ImeOptionsProperty = BindableProperty.Create("ImeOptions", typeof(ImeFlags), typeof(Entry), ImeFlags.Default);

		public static ImeFlags GetImeOptions(BindableObject element) => (ImeFlags)element.GetValue(ImeOptionsProperty);

		public static void SetImeOptions(BindableObject element, ImeFlags value) => element.SetValue(ImeOptionsProperty, value);

		public static ImeFlags ImeOptions(this IPlatformElementConfiguration<Android, FormsElement.Entry> config) => GetImeOptions(config.Element);

		public static IPlatformElementConfiguration<Android, FormsElement.Entry> SetImeOptions(this IPlatformElementConfiguration<Android, FormsElement.Entry> config, ImeFlags value)
		{
			SetImeOptions(config.Element, value);
			return config;
		}
	}

	public static class Button
	{
		public static readonly BindableProperty UseDefaultPaddingProperty = BindableProperty.Create("UseDefaultPadding", typeof(bool), typeof(Button), false);

		public static readonly BindableProperty UseDefaultShadowProperty = BindableProperty.Create("UseDefaultShadow", typeof(bool), typeof(Button), false);

		public static bool GetUseDefaultPadding(BindableObject element) => (bool)element.GetValue(UseDefaultPaddingProperty);

		public static void SetUseDefaultPadding(BindableObject element, bool value) => element.SetValue(UseDefaultPaddingProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.Button> SetUseDefaultPadding(this IPlatformElementConfiguration<Android, FormsElement.Button> config, bool value)
		{
			SetUseDefaultPadding(config.Element, value);
			return config;
		}

		public static bool GetUseDefaultShadow(BindableObject element) => (bool)element.GetValue(UseDefaultShadowProperty);

		public static void SetUseDefaultShadow(BindableObject element, bool value) => element.SetValue(UseDefaultShadowProperty, value);

		public static IPlatformElementConfiguration<Android, FormsElement.Button> SetUseDefaultShadow(this IPlatformElementConfiguration<Android, FormsElement.Button> config, bool value)
		{
			SetUseDefaultShadow(config.Element, value);
			return config;
		}
	}
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
	using FormsElement = Xamarin.Forms;

	public static class Page
	{
		public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

		/// <summary>
		/// This property holds a bool in this stub. In Xamarin.Forms, PrefersStatusBarHidden holds
		/// a StatusBarHiddenMode value whose default is StatusBarHiddenMode.Default.
		/// </summary>
		public static readonly BindableProperty PrefersStatusBarHiddenProperty = BindableProperty.Create("PrefersStatusBarHidden", typeof(bool), typeof(Page), false);

		public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);

		public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

		public static bool UsingSafeArea(this IPlatformElementConfiguration<iOS, FormsElement.Page> config) => GetUseSafeArea(config.Element);

		public static IPlatformElementConfiguration<iOS, FormsElement.Page> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement.Page> config, bool value)
		{
			SetUseSafeArea(config.Element, value);
			return config;
		}

		/// <summary>
		/// Always returns a zero Thickness in this stub. Xamarin.Forms instead reads a
		/// SafeAreaInsets bindable property on the page, which the iOS renderer fills with the
		/// device's insets.
		/// </summary>
		public static Thickness SafeAreaInsets(this IPlatformElementConfiguration<iOS, FormsElement.Page> config) => default(Thickness);
	}

	public static class NavigationPage
	{
		public static readonly BindableProperty IsNavigationBarTranslucentProperty = BindableProperty.Create("IsNavigationBarTranslucent", typeof(bool), typeof(NavigationPage), false);

		public static readonly BindableProperty PrefersLargeTitlesProperty = BindableProperty.Create("PrefersLargeTitles", typeof(bool), typeof(NavigationPage), false);

		public static bool GetIsNavigationBarTranslucent(BindableObject element) => (bool)element.GetValue(IsNavigationBarTranslucentProperty);

		public static void SetIsNavigationBarTranslucent(BindableObject element, bool value) => element.SetValue(IsNavigationBarTranslucentProperty, value);

		public static IPlatformElementConfiguration<iOS, FormsElement.NavigationPage> SetIsNavigationBarTranslucent(this IPlatformElementConfiguration<iOS, FormsElement.NavigationPage> config, bool value)
		{
			SetIsNavigationBarTranslucent(config.Element, value);
			return config;
		}

		public static bool GetPrefersLargeTitles(BindableObject element) => (bool)element.GetValue(PrefersLargeTitlesProperty);

		public static void SetPrefersLargeTitles(BindableObject element, bool value) => element.SetValue(PrefersLargeTitlesProperty, value);

		public static IPlatformElementConfiguration<iOS, FormsElement.NavigationPage> SetPrefersLargeTitles(this IPlatformElementConfiguration<iOS, FormsElement.NavigationPage> config, bool value)
		{
			SetPrefersLargeTitles(config.Element, value);
			return config;
		}
	}
}
