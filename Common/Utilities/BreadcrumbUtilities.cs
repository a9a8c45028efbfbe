/*
 * Builds a text trail from the type names of the pages on screen, joined with " > ", and keeps it
 * in BreadcrumbsString until the next update. It walks the main page first and then each modal
 * page in stack order.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Utilities
{
    public static class BreadcrumbUtilities
    {
        public static string BreadcrumbsString { get; private set; } = "";

        public static void UpdateBreadcrumb()
        {
            var pages = new List<Page>();
            var mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                AddPages(pages, mainPage);
                foreach (var modal in mainPage.Navigation.ModalStack)
                {
                    AddPages(pages, modal);
                }
            }
            // With no application or no main page, the list stays empty and the trail becomes "".
            BreadcrumbsString = string.Join(" > ", pages.Select(p => p.GetType().Name));
        }

        static void AddPages(List<Page> pages, Page page)
        {
            // A NavigationPage adds only its stacked pages, not itself, so a stack holding
            // ListPage and DetailPage gives "ListPage > DetailPage". A container with a current
            // page, such as a TabbedPage, adds itself and then that page.
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Navigation.NavigationStack)
                {
                    AddPages(pages, child);
                }
            }
            else if (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                pages.Add(page);
                AddPages(pages, container.CurrentPage);
            }
            else
            {
                pages.Add(page);
            }
        }
    }
}
