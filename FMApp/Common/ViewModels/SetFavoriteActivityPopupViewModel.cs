/*
 * Drives a popup shown while a favorite image is updated. Start shows a busy label; Completed and
 * OnFailed both stop the progress and close the popup the same way, so a failure shows nothing
 * different.
 */
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class SetFavoriteActivityPopupViewModel : ActivityPopupViewModelBase
    {
        public override void Start()
        {
            IsBusy = true;
            Label = L.T("Updating favorite image..");
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            DispatchClosedEvent(ClosedEvent.Close);
        }

        public void OnFailed()
        {
            IsBusy = false;
            ShowProgress = false;
            DispatchClosedEvent(ClosedEvent.Close);
        }
    }
}
