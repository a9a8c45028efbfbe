using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedTabbedPage : TabbedPage
    {
    }
}
