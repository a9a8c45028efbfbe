/*
 * Shows an asset report page driven by an AssetReportViewModel and answers the view model's
 * events. A deleted asset pops the page, an edit request opens AddAssetPage as a modal, and a
 * toolbar refresh rebuilds the toolbar on the main thread. Reply lists the view model's actions in
 * a bottom sheet unless an update for the task is still in the outbox. The EditPressed flag stops
 * a second edit modal from opening until the first one disappears.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.PreventiveMaintenance.Utilities;
using FMApp.Assets.Utilities;
using FMApp.Assets.ViewModels;
using FMApp.Common.Controls;
using FMApp.Common.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace FMApp.Assets.Views
{
    public class AssetReportPage : FMAppReportPage
    {
        /// <summary>
        /// Hides the base ViewModel with a typed view; the cast holds because the constructor
        /// always passes an AssetReportViewModel to the base.
        /// </summary>
        private new AssetReportViewModel ViewModel
        {
            get { return (AssetReportViewModel) base.ViewModel; }
        }

        public AssetReportPage(int masterId, string title) : base(new AssetReportViewModel(masterId, title))
        {
            ViewModel.AssetDeleted += AssetViewModel_AssetDeleted;
            ViewModel.EditClicked += AssetViewModelOnEditClicked;
            ViewModel.RefreshToolbar += OnRefreshToolbar;
            this.SetViewModel(ViewModel);
        }

        private void OnRefreshToolbar(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(ResetToolbar);
        }

        /// <summary>
        /// The flag is set before the await, so a second tap during the push is ignored; only the
        /// edit page's Disappearing clears it.
        /// </summary>
        private async void AssetViewModelOnEditClicked(object sender, EventArgs e)
        {
            if (!EditPressed)
            {
                EditPressed = true;

                AddAssetPage addAssetPage = new AddAssetPage(ViewModel.Asset, ViewModel.Cache.Report);
                // A delete finished on the edit page also pops this report, through the same
                // handler the view model uses.
                addAssetPage.DeleteCompleted += AssetViewModel_AssetDeleted;
                addAssetPage.Disappearing += PageOnDisappearing;
                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(addAssetPage));
            }
        }

        public override async void ViewModel_ReplyClicked(object sender, EventArgs e)
        {
            // With an outbox item pending, no sheet is shown and only a message is set.
            if (ViewModel.HasOutboxItem)
            {
                ViewModel.Message = L.T("The task has an update in the outbox.");
                return;
            }

            List<BottomSheetButton> buttons = new List<BottomSheetButton>();
            foreach (string viewModelAction in ViewModel.Actions)
            {
                var img = AssetUtilities.DisplayNameToImage(viewModelAction);

                buttons.Add(new BottomSheetButton
                {
                    ImageSource = img.ImageSource,
                    IsSecondary = img.Secondary,
                    Text = viewModelAction,
                    TintColor = img.ImageColor,
                    ButtonCommand = new Command(() => { Action(viewModelAction); })
                });
            }
            await Navigation.PushPopupAsync(new BottomSheet(buttons));
        }

        private bool EditPressed;

        private void PageOnDisappearing(object sender, EventArgs e)
        {
            EditPressed = false;
        }

        private void AssetViewModel_AssetDeleted(object sender, EventArgs e)
        {
            // Runs the pop on the main thread; the returned task is not awaited.
            Device.BeginInvokeOnMainThread(() => { Navigation.PopAsyncFixed(); });
        }
    }
}
