/*
 * Popup model for a plain loading indicator: Start shows a busy, non-cancellable label, Completed
 * closes the popup, and OnFailed keeps it open with a failure label.
 */
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using RalsaRo.Geometry2D;
using RalsaRo.Util;
using FM.Service;
using FMApp.DependencyServices;

namespace FM.Common.ViewModels
{
    public class GenericLoadingActivityPopupViewModel : ActivityPopupViewModelBase
    {
        public override void Start()
        {
            IsBusy = true;
            Label = L.T("Loading..");
            ShowCancelButton = false;
        }

        public void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            DispatchClosedEvent(ClosedEvent.ButtonClicked);
        }

        /// <summary>
        /// Unlike Completed, this raises no closed event, so the popup stays open until it is
        /// closed elsewhere.
        /// </summary>
        public void OnFailed()
        {
            IsBusy = false;
            ShowProgress = false;
            Label = L.T("Download failed");
        }
    }
}
