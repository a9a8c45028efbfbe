/*
 * Shows a searchable asset list built from three ids, passing typed search text to the view model
 * and raising AssetSelected with the tapped item.
 */
using System;

using Xamarin.Forms;
using FMApp.Common.ViewModels;
using FM.Service;

namespace FMApp.Common.Views
{
	public partial class SelectAssetPage : ContentPage
	{
		public SelectAssetViewModel ViewModel;
		public event EventHandler<AssetItem> AssetSelected;
		
		public SelectAssetPage (int buildingMasterId, int roomMasterId, int assetMasterId)
		{
			// The binding context is set before InitializeComponent, so XAML bindings attach to
			// this view model.
			ViewModel = new SelectAssetViewModel (buildingMasterId, roomMasterId, assetMasterId);
			this.BindingContext = ViewModel;
			InitializeComponent ();

			// Only Windows Phone keeps the Update toolbar button.
			if (Device.OS != TargetPlatform.WinPhone)
			{
				ToolbarItems.Remove(UpdateButton);
			}
		}

		void SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			ViewModel.PerformSearch(args.NewTextValue);
		}

		void SearchButtonPressed(object sender, EventArgs e)
		{
			var searchBar = sender as SearchBar;
			// Dropping focus lets the on-screen keyboard close after submitting.
			searchBar.Unfocus();
		}

		void OnItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Item is null when the selection clears; subscribers receive it unchanged.
			var item = e.SelectedItem as AssetItem;
			if (AssetSelected != null) {
				AssetSelected (this, item);
			}
		}
	}
}
