/*
 * Drives a busy popup for a report download: Start sets the busy state and wires the button, then
 * Completed closes it as a success, or OnFailed ends the busy state with a failure label.
 */
using Xamarin.Forms;
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class DownloadReportViewModel : ActivityPopupViewModelBase
    {
        #region Start / complete

        public override void Start()
        {

            IsBusy = true;

            Label = L.T("Loading..");

            ButtonCommand = new Command(ButtonHandler);
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;

            DispatchClosedEvent(ClosedEvent.Success);
        }


        public void OnFailed()
        {
            IsBusy = false;
            ShowProgress = false;

            // No closed event is dispatched here, so the popup stays open showing this text.
            Label = L.T("Download failed");
        }

        #endregion Start / complete


    }
}
