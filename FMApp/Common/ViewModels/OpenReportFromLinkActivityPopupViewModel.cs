/*
 * Drives the popup shown while a report opens from a link. Start shows a busy label, and Stop
 * hides progress and closes the popup as cancelled. Completed and OnFailed both clear busy and
 * close it with the Completed event.
 */
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class OpenReportFromLinkActivityPopupViewModel : ActivityPopupViewModelBase
    {
        public override void Start()
        {
            IsBusy = true;
            
                Label = L.T("Opening report") + "... ";
        }

        public override void Stop()
        {
            
            ShowProgress = false;
            this.DispatchClosedEvent(ActivityPopupViewModelBase.ClosedEvent.Cancelled);
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            this.DispatchClosedEvent(ActivityPopupViewModelBase.ClosedEvent.Completed);
        }

        public void OnFailed()
        {
            IsBusy = false;
            ShowProgress = false;
            this.DispatchClosedEvent(ActivityPopupViewModelBase.ClosedEvent.Completed);
        }
    }
}
