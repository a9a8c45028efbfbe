/*
 * Fetches the estates available for offline room data and tracks which ones the user selects.
 * Update starts an asynchronous request through WS.S and is guarded by IsBusy, so only one request
 * runs at a time. On success the estates are stored and passed to EstatesReceived; on failure
 * UpdateFailed is set. Both paths clear the busy flag and refresh the no-data state. LoadCommand
 * does no work itself and only raises LoadClicked for the page to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FM.Service;
using Xamarin.Forms;
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class RoomOfflineViewModel : ViewModelBase
    {
        object loadLock;

        public ICommand LoadCommand
        {
            get { return _LoadCommand; }
            set
            {
                if (Equals(_LoadCommand, value)) return;
                _LoadCommand = value;
                OnPropertyChanged("LoadCommand");
            }
        }
        ICommand _LoadCommand = null;

        public int FetchedEstates
        {
            get { return _FetchedEstates; }
            set
            {
                if (value == _FetchedEstates) return;
                _FetchedEstates = value;
                OnPropertyChanged("FetchedEstates");
            }
        }
        int _FetchedEstates = 0;

        public event EventHandler<List<MobileEstate>> EstatesReceived = null;

        public event EventHandler LoadClicked = null;

        /// <summary>
        /// Last successfully received estates, used by UpdateBusy to decide whether there is data;
        /// it starts empty.
        /// </summary>
        private List<MobileEstate> Estates = new List<MobileEstate>();

        public List<int> SelectedEstateIds = new List<int>();

        public RoomOfflineViewModel()
        {
            this.PageTitle = L.T("Fetch rooms for offline use");
            this.PullToRefreshCommand = new Command(() => PullToRefresh());

            LoadCommand = new Command((object x) =>
            {
                if (LoadClicked != null)
                    LoadClicked(this, EventArgs.Empty);
            });
        }

        private void PullToRefresh()
        {
            this.IsPullingToRefresh = true;
            this.Update();
        }

        private bool UpdateFailed;
        public void Update()
        {
            // A call made while a request is already running is dropped rather than queued.
            if (IsBusy)
                return;

            UpdateFailed = false;
            IsBusy = true;

            try
            {

                // Exceptions thrown while starting the request are swallowed, which leaves IsBusy
                // set to true.
                WS.S.BeginGetEstatesForRooms((ex, xx) =>
                {
                    // On failure the previous estates are kept, so NoData reflects the last
                    // successful result, or an empty list if none has arrived yet.
                    UpdateFailed = true;
                    this.IsBusy = false;
                    this.UpdateBusy();
                }, (x) =>
                {
                    this.Estates = x;

                    // Listeners receive the estates while IsBusy is still true; the busy state is
                    // cleared only after the event returns.
                    if (EstatesReceived != null)
                        EstatesReceived(this, this.Estates);

                    this.IsBusy = false;
                    this.UpdateBusy();
                });
            }
            catch
            {
            }
        }

        void UpdateBusy()
        {
            this.NoData = !Estates.Any();

            // UpdateFailed and IsBusy are passed along so the no-data message can depend on
            // whether the request failed or is still running.
            this.UpdateNoData(UpdateFailed, IsBusy, L.T("No estates"), "", true);
        }

        /// <summary>
        /// Keeps SelectedEstateIds free of duplicates. Adding an ID already present, or removing
        /// one that is absent, leaves the list unchanged.
        /// </summary>
        public void UpdateSelection(MobileEstate estate, bool include)
        {
            if (include)
            {
                if (!SelectedEstateIds.Contains(estate.MasterID))
                    SelectedEstateIds.Add(estate.MasterID);
            }

            if (!include)
            {
                if (SelectedEstateIds.Contains(estate.MasterID))
                    SelectedEstateIds.Remove(estate.MasterID);
            }
        }
    }
}
