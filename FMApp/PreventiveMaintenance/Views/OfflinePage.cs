/*
 * Shows a modal page bound to an offline-preparation view model, adapts its layout to tablet,
 * phone and Windows Phone, and closes itself when the view model raises Completed or Cancelled.
 * Completion shows a confirmation alert before closing; cancellation closes at once.
 */
using Common.Extensions;
using Common.Utilities;
using System;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public partial class OfflinePage : ContentPage
    {
        private ViewModels.OfflineViewModel ViewModel;

        public OfflinePage()
        {
            ViewModel = new ViewModels.OfflineViewModel();
            BindingContext = ViewModel;
            ViewModel.Completed += this.CompletedHandler;
            ViewModel.Cancelled += this.CancelledHandler;

            // Must run before the layout tweaks below, because the named elements Progress,
            // MainStackLayout and TitleStackLayout are only set up here.
            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                Progress.WidthRequest = 300;
            }
            else
            {
                MainStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                Progress.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            if (Device.OS == TargetPlatform.WinPhone)
            {
                TitleStackLayout.Orientation = StackOrientation.Vertical;
                TitleStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
        }

        private void CancelledHandler(object sender, EventArgs e)
        {
            // Dispatched to the main thread so navigation happens on the UI thread whatever thread
            // raised the event.
            Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsyncFixed(true));
        }

        private void CompletedHandler(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(Language.Translate(""), Language.Translate("Project prepared for offline use"), Language.Translate("OK"));
                // Runs only after the alert is dismissed, because the alert is awaited first.
                await Navigation.PopModalAsyncFixed(true);
            });
        }
    }
}
