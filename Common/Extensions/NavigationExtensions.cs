/*
 * Wraps page, modal and popup navigation so each call runs on the main thread and skips requests
 * that would push a page already on its stack or pop from an empty one. A completed task is
 * returned when there is nothing to do, so callers can always await the result. The popup methods
 * use the Rg popup service's shared stack and don't use the navigation they extend.
 */
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushAsyncFixed(this INavigation navigation, Page page, bool animated = true)
        {
            // Pushing a page already on the navigation stack does nothing instead of adding it
            // twice.
            return OnMainThread(() => navigation.NavigationStack.Contains(page) ? Task.CompletedTask : navigation.PushAsync(page, animated));
        }

        public static Task PopAsyncFixed(this INavigation navigation, bool animated = true)
        {
            // With more than one page the top page is popped; with only a root page, a modal
            // NavigationPage whose root is that page is dismissed; otherwise nothing happens.
            return OnMainThread(() => navigation.NavigationStack.Count > 1 ? navigation.PopAsync(animated)
                : navigation.ModalStack.LastOrDefault() is NavigationPage modal && modal.RootPage == navigation.NavigationStack.FirstOrDefault() ? navigation.PopModalAsync(animated)
                : Task.CompletedTask);
        }

        // iOS shows the page as a sheet unless pageSheet is false; Android always shows modal pages full screen
        public static Task PushModalAsyncFixed(this INavigation navigation, Page page, bool animated = true, bool pageSheet = true)
        {
            return OnMainThread(() => navigation.ModalStack.Contains(page) ? Task.CompletedTask : navigation.PushModalAsync(page, animated));
        }

        public static Task PopModalAsyncFixed(this INavigation navigation, bool animated = true)
        {
            // An empty modal stack gives a completed task, so a second close request does nothing.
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

        /// <summary>
        /// Off the main thread the call is marshalled and the returned task completes when the
        /// navigation task does; on the main thread it runs directly.
        /// </summary>
        static Task OnMainThread(System.Func<Task> navigate)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(navigate) : navigate();
        }
    }
}
