using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    /// <summary>A popup with an activity indicator and a text, shown while something loads.</summary>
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
