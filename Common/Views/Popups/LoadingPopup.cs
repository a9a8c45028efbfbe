/*
 * A popup with a running spinner above a centered text. A tap on the background cannot dismiss it,
 * and it has no close control, so whoever shows it must remove it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    public class LoadingPopup : PopupPage
    {
        public LoadingPopup(string text)
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children = { new ActivityIndicator { IsRunning = true }, new Label { Text = text, HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
