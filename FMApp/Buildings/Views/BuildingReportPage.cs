/*
 * Shows a building report and turns its view model's events into navigation. An edit request opens
 * a modal edit page. A finished edit is re-raised as BuildingEdited and reloads the report. A
 * deletion pops this page.
 */
using Common.Controls;
using Common.Utilities;
using FM.Service;
using FMApp.Common.Controls;
using FMApp.Common.ViewModels;
using System;
using Xamarin.Forms;
using FMApp.Common.Views;
using Common.Extensions;
using Common.Models;

namespace FMApp.Buildings.Views
{
    public class BuildingReportPage : FMAppReportPage
    {
		BuildingReportViewModel BuildingViewModel;

		public event EventHandler BuildingEdited;

		public BuildingReportPage(int masterId, string title)
			: base(new BuildingReportViewModel(masterId, title))
		{
			// Keeps a typed reference to the view model built in the base call, because every
			// handler below needs its building members.
			BuildingViewModel = (BuildingReportViewModel)ViewModel;

			BuildingViewModel.BuildingDeleted += BuildingViewModel_BuildingDeleted;
			BuildingViewModel.BuildingEdited += BuildingViewModel_BuildingEdited;
			BuildingViewModel.EditClicked += EditClicked;
		}

		private async void EditClicked(object sender, EventArgs e)
		{

			EditBuildingPage EditBuildingPage = new EditBuildingPage(BuildingViewModel.Building.MasterID);
			// The modal page's send event reuses the edit handler, so saving there also notifies
			// listeners and reloads this report.
			EditBuildingPage.EditBuildingSent += BuildingViewModel_BuildingEdited;

			await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(EditBuildingPage), true);
		}

		private void BuildingViewModel_BuildingEdited(object sender, EventArgs e)
		{
			// Listeners are told before Update runs, and they get null event args.
			BuildingEdited?.Invoke(this, null);
			BuildingViewModel.Update();
		}

		private void BuildingViewModel_BuildingDeleted(object sender, EventArgs e)
		{
			// Page navigation has to run on the UI thread, and posting it there lets the deletion
			// event be raised from any thread.
			Device.BeginInvokeOnMainThread(() => Navigation.PopAsyncFixed());
		}
	}
}
