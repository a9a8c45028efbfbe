/*
 * Drives the popup shown while room data is refreshed, with its button hidden. Start marks it busy
 * and sets a first message, UpdateProgress replaces the label, and Completed clears busy and
 * progress and closes it with Skip.
 */
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class PopupUpdateRoomsViewModel : ActivityPopupViewModelBase
    {
        public PopupUpdateRoomsViewModel()
        {
            ButtonCommand = new Command(ButtonHandler);
            this.ShowButton = false;
        }

        public override void Start()
        {
            IsBusy = true;
            UpdateProgress(L.T("Could not find room, updating data.."));
        }

        public void UpdateProgress(string message)
        {
            this.Label = message;
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            DispatchClosedEvent(ClosedEvent.Skip);
        }
    }
}
