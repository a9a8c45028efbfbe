using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Utilities
{
    /// <summary>
    /// Alerts for view models, which hold a navigation but no page: shown on the top page of that navigation.
    /// </summary>
    public static class NavigationAlertExtensions
    {
        public static Task DisplayAlert(this INavigation navigation, string title, string message, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => GetTopPage(navigation).DisplayAlert(title, message, cancel));
        }

        public static Task<bool> DisplayAlert(this INavigation navigation, string title, string message, string accept, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => GetTopPage(navigation).DisplayAlert(title, message, accept, cancel));
        }

        static Page GetTopPage(INavigation navigation)
        {
            return navigation?.ModalStack.LastOrDefault() ?? navigation?.NavigationStack.LastOrDefault() ?? CalbedexUtil.GetCurrentPage();
        }
    }
}
