/*
 * Navigation page that calls OnPopped on every popped ExtendedContentPage. It covers both single
 * pops and pop-to-root, which reports several pages at once; pages of other types are skipped.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedNavigationPage : NavigationPage
    {
        public ExtendedNavigationPage(Page root) : base(root)
        {
            Popped += (sender, e) => (e.Page as ExtendedContentPage)?.OnPopped();
            PoppedToRoot += (sender, e) =>
            {
                foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                    (page as ExtendedContentPage)?.OnPopped();
            };
        }
    }
}
