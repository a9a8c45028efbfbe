/*
 * Tabbed page that addresses its tabs by index. It stores a badge string on a child page through
 * an attached property and can switch the shown page; both silently ignore an index outside
 * Children.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedTabbedPage : TabbedPage
    {
        public static readonly BindableProperty BadgeProperty = BindableProperty.CreateAttached("Badge", typeof(string), typeof(ExtendedTabbedPage), null);

        public Color SelectedItemColor { get; set; }

        public int DefaultTabIndex { get; set; }

        /// <summary>
        /// IndexOf gives -1 when CurrentPage is not among Children.
        /// </summary>
        public int CurrentTab => Children.IndexOf(CurrentPage);

        /// <summary>
        /// The badge is stored on the child page itself, not on this tabbed page; null clears it to
        /// the property's default.
        /// </summary>
        public void SetBadge(int tabIndex, string badge)
        {
            if (tabIndex >= 0 && tabIndex < Children.Count)
            {
                Children[tabIndex].SetValue(BadgeProperty, badge);
            }
        }

        public void SetCurrentPage(int tabIndex)
        {
            if (tabIndex >= 0 && tabIndex < Children.Count)
            {
                CurrentPage = Children[tabIndex];
            }
        }
    }
}
