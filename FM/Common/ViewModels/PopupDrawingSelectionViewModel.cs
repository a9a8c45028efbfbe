/*
 * Popup model shown while the drawing hierarchy loads: it starts busy with a progress label,
 * UpdateProgress swaps the label, and Completed closes the popup.
 */
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class PopupDrawingSelectionViewModel : ActivityPopupViewModelBase
    {
        public PopupDrawingSelectionViewModel()
        {
            // The button is wired to the base handler but is hidden from the start.
            this.ButtonCommand = new Command(ButtonHandler);
            ShowButton = false;
        }

        public override void Start()
        {
            IsBusy = true;
            UpdateProgress(L.T("Retrieving drawing hierarchy.."));
        }

        public void UpdateProgress(string message)
        {
            Label = message;
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            DispatchClosedEvent(ClosedEvent.ButtonClicked);
        }
    }
}
