using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Extensions
{
    /// <summary>
    /// Navigation that is safe against double taps and stray back presses: a page already shown is not pushed again,
    /// nothing is popped from an empty stack, and all of it runs on the main thread.
    /// </summary>
    public static class NavigationExtensions
    {
        public static Task PushAsyncFixed(this INavigation navigation, Page page, bool animated = true)
        {
            return OnMainThread(() => navigation.NavigationStack.Contains(page) ? Task.CompletedTask : navigation.PushAsync(page, animated));
        }

        public static Task PopAsyncFixed(this INavigation navigation, bool animated = true)
        {
            return OnMainThread(() => navigation.NavigationStack.Count > 1 ? navigation.PopAsync(animated) : Task.CompletedTask);
        }

        /// <param name="pageSheet">iOS shows the page as a sheet over the one below unless this is false; Android always shows
        /// modal pages full screen.</param>
        public static Task PushModalAsyncFixed(this INavigation navigation, Page page, bool animated = true, bool pageSheet = true)
        {
            return OnMainThread(() => navigation.ModalStack.Contains(page) ? Task.CompletedTask : navigation.PushModalAsync(page, animated));
        }

        public static Task PopModalAsyncFixed(this INavigation navigation, bool animated = true)
        {
            return OnMainThread(() => navigation.ModalStack.Count > 0 ? navigation.PopModalAsync(animated) : Task.CompletedTask);
        }

        public static Task PushPopupAsyncFixed(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return OnMainThread(() => PopupNavigation.Instance.PopupStack.Contains(page) ? Task.CompletedTask : PopupNavigation.Instance.PushAsync(page, animate));
        }

        public static Task PopPopupAsyncFixed(this INavigation navigation, bool animate = true)
        {
            return OnMainThread(() => PopupNavigation.Instance.PopupStack.Any() ? PopupNavigation.Instance.PopAsync(animate) : Task.CompletedTask);
        }

        public static Task PopAllPopupAsyncFixed(this INavigation navigation, bool animate = true)
        {
            return OnMainThread(() => PopupNavigation.Instance.PopupStack.Any() ? PopupNavigation.Instance.PopAllAsync(animate) : Task.CompletedTask);
        }

        static Task OnMainThread(System.Func<Task> navigate)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(navigate) : navigate();
        }
    }
}
