using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedNavigationPage : NavigationPage
    {
        public ExtendedNavigationPage(Page root) : base(root)
        {
        }
    }
}
