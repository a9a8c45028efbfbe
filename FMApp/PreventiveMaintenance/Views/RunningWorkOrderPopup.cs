/*
 * Popup shown after a work-order check-in or check-out; tapping the background does not close it.
 * On check-out it shows the time since UserConfig's CurrentWorkOrderStarted and offers two
 * buttons. Adding the time removes the popup and raises ApproveClicked, while Skip raises
 * SkipClicked without removing the popup. On check-in it only explains how time is registered and
 * closes on OK.
 */
using System;
using Common.Utilities;
using FM.Common.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public class RunningWorkOrderPopup : PopupPage
    {
        public event EventHandler ApproveClicked;

        public event EventHandler SkipClicked;

        public RunningWorkOrderPopup(bool checkOut)
        {
            CloseWhenBackgroundIsClicked = false;
            var layout = new StackLayout();
            if (checkOut)
            {
                // Without a recorded start time the fallback is the current time, which gives a
                // zero duration.
                var registered = DateTime.UtcNow - (UserConfig.Instance.CurrentWorkOrderStarted ?? DateTime.UtcNow);
                layout.Children.Add(new Label { Text = L.T("Checked out"), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center });
                // hh is the hours component, so whole days are not shown: 26 hours display as
                // 02:00:00.
                layout.Children.Add(new Label { Text = L.T("Time registered since the check-in") + ": " + registered.ToString(@"hh\:mm\:ss"), HorizontalTextAlignment = TextAlignment.Center });
                layout.Children.Add(new Button { Text = L.T("Add the time to the work order"), Command = new Command(() =>
                {
                    // The removal is not awaited, and ApproveClicked is raised right away.
                    PopupNavigation.Instance.RemovePageAsync(this);
                    ApproveClicked?.Invoke(this, EventArgs.Empty);
                }) });
                layout.Children.Add(new Button { Text = L.T("Skip"), Command = new Command(() => SkipClicked?.Invoke(this, EventArgs.Empty)) });
            }
            else
            {
                layout.Children.Add(new Label { Text = L.T("Checked in"), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center });
                layout.Children.Add(new Label { Text = L.T("The time is registered on the work order until you check out by scanning the QR code again."), HorizontalTextAlignment = TextAlignment.Center });
                layout.Children.Add(new Button { Text = L.T("OK"), Command = new Command(() => PopupNavigation.Instance.RemovePageAsync(this)) });
            }
            Content = new Frame { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(40), Content = layout };
        }
    }
}
