using Xamarin.Forms;

namespace Common.Controls
{
    public class ExtendedContentPage : ContentPage
    {
    }
}
