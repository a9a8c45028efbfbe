/*
 * Shows a searchable asset list whose view model is built from a filter, classification id and
 * folder name. Picking a row pushes a report page for that asset. The view model's NewAsset event
 * opens a modal add page, and a completed add reloads the list with Update(true). Later
 * appearances reload with Update(false).
 */
using System;
using Xamarin.Forms;

using Common.Extensions;
using Common.Controls;
using Common.Utilities;
using FM.Common.Caching;
using FM.Service;
using FMApp.Assets.ViewModels;


namespace FMApp.Assets.Views
{
    public partial class AssetListPage : ContentPage
    {
        public AssetListViewModel ViewModel;
        public int? BuildingMasterID = null;

        /// <summary>
        /// Set to false on the first OnAppearing, so that call skips its reload because the
        /// constructor has already called Update(true).
        /// </summary>
        bool justCreated = true;


        public AssetListPage(AssetFilter filter, int classificationMasterId, string folderName)
        {
            ViewModel = new AssetListViewModel(filter, classificationMasterId, folderName);

            BindingContext = ViewModel;
            ViewModel.NewAsset += NewAsset_Clicked;
            ViewModel.Update(true);

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }


        void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, System.EventArgs e)
        {
            (sender as SearchBar).Unfocus();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection in OnAppearing raises this handler again with no item, and
            // this check skips that call.
            if (AssetView.SelectedItem != null)
            {
                var asset = AssetView.SelectedItem as AssetListItem;
                var assetReportPage = new AssetReportPage (asset.MasterID, asset.Name);
                await Navigation.PushAsyncFixed(assetReportPage);
            }
        }

        async void NewAsset_Clicked(object sender, System.EventArgs e)
        {
            var newAsset = ViewModel.GetNewAsset();
            // The new asset's related building is overridden only when this page was given a
            // building id.
            if (BuildingMasterID != null)
                newAsset.RelatedBuildingMasterID = BuildingMasterID.Value;
            
            var addAssetPage = new AddAssetPage(newAsset, true, null, null);
            addAssetPage.AddAssetSent += AssetAdded;

            var extendedNavigationPage = new ExtendedNavigationPage(addAssetPage);
            await Navigation.PushModalAsyncFixed(extendedNavigationPage);
        }

        void AssetAdded(object sender, EventArgs eventArgs)
        {
            ViewModel.Update(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!justCreated) ViewModel.Update(false);
            justCreated = false;
            // Clearing the selection lets the same row be tapped again after returning from its
            // report page.
            AssetView.SelectedItem = null;
        }
    }
}
