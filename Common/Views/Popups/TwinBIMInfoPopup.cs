/*
 * An information popup with Continue and Cancel buttons. Show pushes a new instance. Each button
 * first removes the popup and only after that removal finishes runs its matching action, which may
 * be null. The constructor is private, so Show is the only way to open one, and a background tap
 * does not dismiss it.
 */
using System;
using Common.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Views.Popups
{
    public class TwinBIMInfoPopup : PopupPage
    {
        TwinBIMInfoPopup(Action onContinue, Action onCancel)
        {
            CloseWhenBackgroundIsClicked = false;
            var continueButton = new Button { Text = L.T("Continue") };
            continueButton.Clicked += (sender, e) => Close(onContinue);
            var cancelButton = new Button { Text = L.T("Cancel") };
            cancelButton.Clicked += (sender, e) => Close(onCancel);

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = L.T("TwinBIM"), FontAttributes = FontAttributes.Bold },
                    new Label { Text = L.T("Point the camera at the room you are in and walk slowly: the model is placed over the camera image as the room is recognized.") },
                    continueButton,
                    cancelButton
                }
            };
        }

        public static void Show(Action onContinue, Action onCancel)
        {
            // The push is not awaited, so Show returns before the popup is on screen.
            PopupNavigation.Instance.PushAsync(new TwinBIMInfoPopup(onContinue, onCancel));
        }

        async void Close(Action then)
        {
            // Awaiting the removal means the action runs with this popup already gone from the
            // popup stack.
            await PopupNavigation.Instance.RemovePageAsync(this);
            then?.Invoke();
        }
    }
}
