/*
 * Shows a popup whose header, spinner, progress bar, message, action button and cancel button are
 * all bound to an ActivityPopupViewModelBase, and starts the view model's work the first time the
 * popup appears. The popup does not close itself. It listens to the view model's Closed event and
 * turns it into one of its own two events: a Success outcome raises Succeeded, and every other
 * outcome raises Closed with the same value. A tap on the background does not dismiss it, so the
 * view model's Closed is the only way the page reports an ending.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Common.Utilities;
using Common.ViewModels;

namespace Common.Views
{
    public class ActivityPopupPage : PopupPage
    {
        readonly ActivityPopupViewModelBase ViewModel;
        /// <summary>
        /// OnAppearing can run more than once for the same page, and this flag makes
        /// ViewModel.Start run only on the first call.
        /// </summary>
        bool started;

        public ActivityPopupPage(ActivityPopupViewModelBase viewModel, bool transparentBackground = false)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;
            // Without this, a background tap would remove the popup while the view model's work
            // kept running and neither event was raised.
            CloseWhenBackgroundIsClicked = false;
            if (transparentBackground)
                BackgroundColor = Color.Transparent;
            // The page relies on this subscription to report the outcome. Without it, Succeeded
            // and Closed would never fire.
            ViewModel.Closed += ViewModel_Closed;

            var header = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            header.SetBinding(Label.TextProperty, nameof(ActivityPopupViewModelBase.HeaderLabel));

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ActivityPopupViewModelBase.IsBusy));

            var progress = new ProgressBar();
            progress.SetBinding(ProgressBar.ProgressProperty, nameof(ActivityPopupViewModelBase.Progress));
            // The bar is shown only while ShowProgress is true. The spinner above it has no
            // visibility binding and only stops running when IsBusy turns false.
            progress.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowProgress));

            var label = new Label { HorizontalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, nameof(ActivityPopupViewModelBase.Label));

            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(ActivityPopupViewModelBase.ButtonLabel));
            button.SetBinding(Button.CommandProperty, nameof(ActivityPopupViewModelBase.ButtonCommand));
            button.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowButton));

            // The text is fixed and localized once. Only its command and its visibility follow the
            // view model.
            var cancel = new Button { Text = L.T("Cancel") };
            cancel.SetBinding(Button.CommandProperty, nameof(ActivityPopupViewModelBase.CancelCommand));
            cancel.SetBinding(IsVisibleProperty, nameof(ActivityPopupViewModelBase.ShowCancelButton));

            Content = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(40),
                Content = new StackLayout { Children = { header, activityIndicator, progress, label, button, cancel } }
            };
        }

        /// <summary>
        /// Raised for every ClosedEvent value except Success, and the value is passed on unchanged.
        /// </summary>
        public event EventHandler<ActivityPopupViewModelBase.ClosedEvent> Closed;

        /// <summary>
        /// Raised instead of Closed when the view model closes with Success. It carries no outcome
        /// value.
        /// </summary>
        public event EventHandler Succeeded;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (started)
                return;
            started = true;
            ViewModel.Start();
        }

        void ViewModel_Closed(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            // Exactly one of the two events fires for each Closed raised by the view model.
            if (e == ActivityPopupViewModelBase.ClosedEvent.Success)
                Succeeded?.Invoke(this, EventArgs.Empty);
            else
                Closed?.Invoke(this, e);
        }
    }
}
