using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class PageExtensions
    {
        /// <summary>Lets the view model navigate from the page.</summary>
        public static void SetViewModel(this Page page, ViewModelBase viewModel)
        {
            viewModel.Navigation = page.Navigation;
        }
    }
}
