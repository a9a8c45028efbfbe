/*
 * A room picker for one building that binds a view model and funnels every choice (a list tap, a
 * view-model pick, or the all-rooms command behind Skip) into one RoomSelected event. Scroll
 * requests from the view model are held until the page first appears. Pressing back disposes the
 * view model.
 */
using System;

using Common.Extensions;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FM.Common.Views
{
	public partial class SelectRoomFromListPage : ContentPage
	{
		public SelectRoomFromListViewModel ViewModel;
		/// <summary>
		/// Stays false until OnAppearing; earlier scroll requests are parked in IndexToScrollTo
		/// instead.
		/// </summary>
		bool ReadyToScrollToList;
		int IndexToScrollTo;

		public ToolbarItem SkipButton;

		public SelectRoomFromListPage(Building building, bool showSkip = false)
		{
			InitializeComponent();

			ViewModel = new SelectRoomFromListViewModel(building);
			BindingContext = ViewModel;
			ViewModel.ScrollToRow += ScrollToRow;
			ViewModel.AllRoomsSelected += ViewModel_AllRoomsSelected;
			ViewModel.RoomSelected += ViewModel_RoomSelected;
			// Handlers are attached first so any events Update raises reach this page.
			ViewModel.Update();

			SkipButton = new ToolbarItem
			{
				Text = L.T("Skip"),
				Icon = "ForwardWhite.png",
				Order = ToolbarItemOrder.Primary,
				Priority = 1,
				Command = ViewModel.SelectAllRoomsCommand
			};

			if (showSkip)
			{
				ToolbarItems.Add(SkipButton);
			}

			this.SetToolbarTitleCommand(ViewModel.SelectFloorCommand);

		}

		private void ViewModel_AllRoomsSelected(object sender, EventArgs e)
		{
			// This built room with MasterID 0 stands for every room in the chosen building.
			DispatchRoomSelected(new RoomMobile
			{
				MasterID = 0,
				Name = L.T("All rooms"),
				BuildingMasterId = ViewModel.SelectedBuilding.MasterID
			});
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			ReadyToScrollToList = true;

			// Zero means nothing is pending, and the index is reset after use so it is replayed
			// once.
			if (IndexToScrollTo > 0)
			{
				RoomList?.ScrollToRow(IndexToScrollTo);
				IndexToScrollTo = 0;
			}
		}

		void ScrollToRow(object sender, int index)
		{
			// The flag check and the scroll run on the main thread, where OnAppearing also runs.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (ReadyToScrollToList)
				{
					RoomList?.ScrollToRow(index);
				}
				else
				{
					IndexToScrollTo = index;
				}
			});
		}

		protected override bool OnBackButtonPressed()
		{
			ViewModel?.Dispose();
			return base.OnBackButtonPressed();
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// A cleared selection gives null here, and null is still passed on to subscribers.
			var room = e.SelectedItem as RoomMobile;

			DispatchRoomSelected(room);
		}

		private void ViewModel_RoomSelected(object sender, RoomMobile room)
		{
			DispatchRoomSelected(room);
		}

		private void DispatchRoomSelected(RoomMobile room)
		{
			RoomSelected?.Invoke(this, room);
		}

		public event EventHandler<RoomMobile> RoomSelected;

		private void SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			ViewModel.PerformSearch(args.NewTextValue);
		}

		private void SearchButtonPressed(object sender, EventArgs e)
		{
			(sender as SearchBar)?.Unfocus();
		}
	}
}
