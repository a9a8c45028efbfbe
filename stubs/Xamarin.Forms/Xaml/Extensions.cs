// Stands in for Xamarin.Forms.Xaml.Extensions: what a generated InitializeComponent() calls to build the tree from its XAML.
namespace Xamarin.Forms.Xaml
{
	public static class Extensions
	{
		public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
		{
			XamlLoader.Load(view, xaml);
			return view;
		}
	}
}
