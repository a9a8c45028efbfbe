/*
 * Shows an alert on the main thread over the topmost page of a navigation object. That page is the
 * last modal page, or else the last pushed page, or else the app's current page; the last case
 * also covers a null navigation.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Utilities
{
    public static class NavigationAlertExtensions
    {
        public static Task DisplayAlert(this INavigation navigation, string title, string message, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => GetTopPage(navigation).DisplayAlert(title, message, cancel));
        }

        /// <summary>
        /// The task's result is true when the accept button was pressed.
        /// </summary>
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
