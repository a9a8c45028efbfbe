/*
 * Shows a room report by giving the base report page a RoomReportViewModel built from the room id
 * and title. The page then relays that view model's events: an edit request opens EditRoomPage for
 * the same MasterID, and an edit notice is passed on as this page's RoomEdited.
 */
using System;
using Xamarin.Forms;
using FMApp.Rooms.ViewModels;
using Common.Extensions;

namespace FMApp.Common.Views
{
    public partial class RoomReportPage : FMAppReportPage
    {
        public RoomReportPage(int masterId, string title) : base(new RoomReportViewModel(masterId, title))
        {
            InitializeComponent();
            // A typed reference is kept so the room-specific events can be subscribed to.
            RoomViewModel = (RoomReportViewModel)ViewModel;
            RoomViewModel.RoomDeleted += RoomViewModel_RoomDeleted;
            RoomViewModel.RoomEdited += RoomViewModel_RoomEdited;
            RoomViewModel.EditClicked += EditClicked;
        }

        RoomReportViewModel RoomViewModel;

        private async void EditClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsyncFixed(new EditRoomPage(RoomViewModel.MasterID));
        }

        public event EventHandler RoomEdited;

        private void RoomViewModel_RoomEdited(object sender, EventArgs e)
        {
            // The event is raised with null args, so handlers must not read them.
            RoomEdited?.Invoke(this, null);
        }

        void RoomViewModel_RoomDeleted(object sender, EventArgs e)
        {
            // After a deletion the page removes itself from the stack, on the main thread.
            Device.BeginInvokeOnMainThread(() => { Navigation.PopAsyncFixed(); });
        }
    }
}
