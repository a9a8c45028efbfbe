/*
 * Searchable list for picking a building or a lot from the caches. It is sorted by distance when a
 * saved position exists and by name otherwise. It listens to both caches, rebuilds the whole list
 * on each change, and starts a cache update after the first build. The row whose master ID matches
 * the given one gets a checkmark. Dispose detaches the listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;

namespace FM.Common.ViewModels
{
    public class SelectLocationFromListViewModel : ViewModelSearchable<LocationListItem>
    {
        readonly LocationContext Context;
        readonly int SelectedMasterID;

        public SelectLocationType SelectLocationType { get; set; }

        bool showTypeSwitch;
        public bool ShowTypeSwitch
        {
            get { return showTypeSwitch; }
            set
            {
                if (showTypeSwitch == value) return;
                showTypeSwitch = value;
                OnPropertyChanged();
            }
        }

        bool onlyShowBIM;
        public bool OnlyShowBIM
        {
            get { return onlyShowBIM; }
            set
            {
                if (onlyShowBIM == value) return;
                onlyShowBIM = value;
                OnPropertyChanged();
                UpdateList();
            }
        }

        public SelectLocationFromListViewModel(SelectLocationType type, LocationContext context, int selectedMasterID)
        {
            // The combined building-lot-GPS type is narrowed to Building because this list shows
            // one kind at a time; other types pass through, and ShowsLots picks lots for Lot and
            // LotAndGPS.
            SelectLocationType = type == SelectLocationType.BuildingLotAndGps ? SelectLocationType.Building : type;
            Context = context;
            SelectedMasterID = selectedMasterID;
            // The sort is chosen once here; a position that becomes available later does not
            // change it.
            OrderBy = LocationHelper.SavedPosition.IsAvailable ? SortType.SortNumericDecimal : SortType.SortAlphabetical;

            // Handlers are attached before UpdateList and the cache updates, so changes raised by
            // those updates reach this list. The first build shows what is already cached.
            BuildingCache.Instance.CacheChanged += CacheChanged;
            LotCache.Instance.CacheChanged += CacheChanged;
            UpdateList();
            BuildingCache.Instance.Update();
            LotCache.Instance.Update();
        }

        bool ShowsLots => SelectLocationType == SelectLocationType.Lot || SelectLocationType == SelectLocationType.LotAndGPS;

        void CacheChanged(object sender, EventArgs e)
        {
            UpdateList();
        }

        public void UpdateList()
        {
            var position = LocationHelper.SavedPosition;
            List<LocationListItem> items;
            if (ShowsLots)
            {
                PageTitle = L.T("Select lot");
                // The name falls back to the plain name when the combined one is null. Without a
                // saved position every Distance is 0, and DistanceText comes from the lot itself,
                // not from this calculation.
                items = LotCache.Instance.GetLots(Context).Select(l => new LocationListItem
                {
                    ID = l.MasterID,
                    Name = l.NameAndAlternativeName ?? l.Name,
                    Detail = l.CombinedLocationEstate,
                    Lot = l,
                    Distance = position.IsAvailable ? position.GetDistanceTo(l.Latitude, l.Longitude) : 0,
                    DistanceText = l.Distance,
                    Accessory = CellExtensions.BoolToCheckmark(l.MasterID == SelectedMasterID)
                }).ToList();
            }
            else
            {
                PageTitle = L.T("Select building");
                // OnlyShowBIM keeps only buildings with 3D. Its setter rebuilds the list at once
                // when it changes.
                items = BuildingCache.Instance.GetBuildings(Context).Where(b => !OnlyShowBIM || b.Has3D).Select(b => new LocationListItem
                {
                    ID = b.MasterID,
                    Name = b.NameAndAlternativeName,
                    Detail = b.Address,
                    Building = b,
                    Distance = position.IsAvailable ? position.GetDistanceTo(b.Latitude, b.Longitude) : 0,
                    DistanceText = b.Distance,
                    Accessory = CellExtensions.BoolToCheckmark(b.MasterID == SelectedMasterID)
                }).ToList();
            }
            SetCollectionFromList(items);
            // The no-data state follows whichever cache is being shown, with the matching empty
            // text.
            UpdateNoDataWithDefaultBehaviour(ShowsLots ? (global::Common.Caching.ProgramCacheBase)LotCache.Instance : BuildingCache.Instance, ShowsLots ? L.T("No lots") : L.T("No buildings"));
        }

        protected override bool IncludeItem(string searchString, LocationListItem item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Name, item.Detail);
        }

        protected override string GetOrderByString(LocationListItem item)
        {
            return item.Name;
        }

        protected override double GetOrderByDouble(LocationListItem item)
        {
            return item.Distance;
        }

        /// <summary>
        /// Without this call, the shared caches keep calling UpdateList on this model.
        /// </summary>
        public void Dispose()
        {
            BuildingCache.Instance.CacheChanged -= CacheChanged;
            LotCache.Instance.CacheChanged -= CacheChanged;
        }
    }
}
