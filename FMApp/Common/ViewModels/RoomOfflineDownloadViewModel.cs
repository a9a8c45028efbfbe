/*
 * Downloads room reports for a list of estates so they are available offline, one estate and one
 * page at a time. Start calls LoadNextEstate, which takes the next ID. Each received page is
 * persisted; then either the next page is requested or, on the last or an empty page, progress
 * advances and the next estate begins. Once the list is empty, Completed shows a success or error
 * message on the main thread.
 */
using System.Collections.Generic;
using Common.Utilities;
using Common.ViewModels;
using FM.Rooms.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class RoomOfflineDownloadViewModel : ActivityPopupViewModelBase
    {
        /// <summary>
        /// The caller's list is used directly and is emptied as estates are taken.
        /// </summary>
        private readonly List<int> estateIds;

        private int estateCount;
        private int fetchedEstates;

        private bool isStopped;
        private bool failed;

        public RoomOfflineDownloadViewModel(List<int> ids)
        {
            estateIds = ids;
            // Captured up front because estateIds shrinks. It is the denominator for progress.
            estateCount = ids.Count;
        }

        public override void Start()
        {
            ButtonLabel = L.T("Cancel");
            IsBusy = true;
            ShowProgress = true;

            LoadNextEstate();
        }

        private void LoadNextEstate()
        {
            if (estateIds.Count == 0)
            {
                Completed();
                return;
            }

            var nextEstateId = estateIds[0];
            estateIds.Remove(nextEstateId);

            LoadEstate(nextEstateId);
        }

        private void LoadEstate(int id, int pageNumber = 0)
        {
            try
            {
                // On error the estate is abandoned: failed is set and, unless stopped, the next
                // estate starts. Only estates whose last page arrived add to progress.
                WS.S.BeginGetRoomReportsForPlacement(
                    id,
                    0,
                    0,
                    pageNumber,
                    (e, x) => { failed = true; if (!isStopped) LoadNextEstate(); },
                    response => { RoomsReceived(response, id); }
                );
            }
            catch
            {
                // ignored
            }
        }

        private void RoomsReceived(RoomReportsResponse r, int estateId)
        {
            // Rooms are persisted even after Stop, so a page already in flight is still saved;
            // only the follow-up requests stop.
            RoomReportCache.Instance.PersistRooms(r.Rooms);

            if (isStopped)
            {
                return;
            }

            if (r.IsLastPage || r.Rooms.Count == 0)
            {
                fetchedEstates++;
                // The cast avoids integer division. For example, 3 of 4 estates done gives 0.75.
                SetProgress(fetchedEstates / (double)estateCount);
                LoadNextEstate();
                return;
            }

            LoadEstate(estateId, r.PageNumber + 1);
        }

        private void Completed()
        {
            IsBusy = false;
            ShowProgress = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                Label = failed ? L.T("An error occurred") : L.T("Rooms for the selected estates are now available offline.");
                HeaderLabel = failed ? L.T("Download failed") : L.T("Done");
                ButtonLabel = L.T("OK");
                ShowCancelButton = false;
                ShowButton = true;
            });
        }

        public override void Stop()
        {
            IsBusy = false;
            isStopped = true;
        }
    }
}
