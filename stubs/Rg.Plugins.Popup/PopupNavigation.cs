// Stands in for Rg.Plugins.Popup's popup navigation (IPopupNavigation, PopupNavigation.Instance) and its INavigation
// extensions. The stack is kept here for real: PopupStack is what the screen shows on top of the application's pages,
// the last page topmost; a pushed page gets the main page as parent and appears, a removed one disappears.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// Unlike Rg.Plugins.Popup's IPopupNavigation, this interface declares no Pushing, Pushed,
    /// Popping or Popped events, so code that subscribes to them has nothing to bind to here.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly object _locker = new object();
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_locker)
                    return _popupStack.ToList();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_locker)
            {
                if (_popupStack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _popupStack.Add(page);
            }
            // No native view is added here: the page only gets a parent, its appearing call and
            // the animation hooks, whereas Rg.Plugins.Popup hands the page to its platform layer
            // to be shown.
            return InvokeThreadSafe(async () =>
            {
                page.Parent = Application.Current?.MainPage;
                page.SendAppearing();
                if (CanBeAnimated(page, animate))
                {
                    page.Animation.Preparing(page.Content, page);
                    await page.Animation.Appearing(page.Content, page);
                }
            });
        }

        public Task PopAsync(bool animate = true)
        {
            lock (_locker)
            {
                if (_popupStack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
            }
        }

        public Task PopAllAsync(bool animate = true)
        {
            lock (_locker)
            {
                if (_popupStack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return Task.WhenAll(_popupStack.ToList().Select(page => RemovePageAsync(page, animate)));
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new NullReferenceException("Page can not be null");
            lock (_locker)
            {
                if (!_popupStack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            return InvokeThreadSafe(async () =>
            {
                if (CanBeAnimated(page, animate))
                {
                    await page.Animation.Disappearing(page.Content, page);
                    page.Animation.Disposing(page.Content, page);
                }
                page.SendDisappearing();
                page.Parent = null;
            });
        }

        static bool CanBeAnimated(PopupPage page, bool animate) => animate && page.IsAnimationEnabled && page.Animation != null;

        static Task InvokeThreadSafe(Func<Task> action) => Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(action) : action();
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Rg.Plugins.Popup's extensions also offer RemovePopupPageAsync, which this class does not
    /// have.
    /// </summary>
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);

        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
    }
}
