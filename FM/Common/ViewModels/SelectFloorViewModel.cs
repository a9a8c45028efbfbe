/*
 * Floor picker model for one building. It refreshes the floor cache and turns the building's
 * floors into FloorItems marked against the current selection. It can append an "All floors" entry
 * and then updates the no-data status. Search matches the floor name by words; number ordering
 * uses FloorNumber and text ordering uses Name.
 */
using System.Linq;
using System.Windows.Input;
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class SelectFloorViewModel : ViewModelSearchable<FloorItem>
    {
        private ICommand _SortCommand;

        public ICommand SortCommand
        {
            get { return _SortCommand; }
            private set
            {
                if (Equals(_SortCommand, value))
                {
                    return;
                }

                _SortCommand = value;
                OnPropertyChanged(nameof(SortCommand));
            }
        }

        private int? selectedMasterID;
        private int BuildingMasterId;
        private FloorItem EmptyItem;
        private bool showAllFloors;

        public SelectFloorViewModel(int buildingMasterId, int? selectedMasterID, bool showAllFloors)
        {
            BuildingMasterId = buildingMasterId;
            // The "All floors" entry uses MasterID 0 and FloorNumber -1000 as its number sort key;
            // its HasChecked stays false, so it never shows a checkmark.
            EmptyItem = new FloorItem
            {
                BuildingMasterId = BuildingMasterId,
                MasterID = 0,
                Name = L.T("All floors"),
                FloorNumber = -1000
            };

            OrderBy = SortType.Number;
            PageTitle = L.T("Select floor");

            // Update(true) is called before UpdateList reads floors from the cache.
            FloorCache.Instance.Update(true);

            this.selectedMasterID = selectedMasterID;
            this.showAllFloors = showAllFloors;

            SortCommand = new Command(() => { });

            UpdateList();
        }

        private void UpdateList()
        {
            var tmp = FloorCache.Instance.GetFloorsForBuilding(BuildingMasterId).Select(x =>
            {
                var item = x;

                // With selectedMasterID 7, every floor gets HasChecked true and only the floor
                // with MasterID 7 is Checked; with null, no floor is marked.
                return FloorItem.From(item, selectedMasterID.HasValue, selectedMasterID == x.MasterID);
            }).ToList();
            if (showAllFloors) tmp.Add(EmptyItem);
            Items = new System.Collections.ObjectModel.ObservableCollection<FloorItem>(tmp);

            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // This is counted after Items is replaced, so the "All floors" entry on its own keeps
            // NoData false.
            NoData = !UngroupedItems.Any();
            NoDataText = L.T("No floors");

            SetStatusChanged();
        }

        protected override bool IncludeItem(string searchString, FloorItem item)
        {
            return DaluxUtil.ContainsWords(searchString, item.Name);
        }

        protected override string GetOrderByString(FloorItem item)
        {
            return item?.Name;
        }

        protected override int GetOrderByInteger(FloorItem item)
        {
            // A null item sorts as int.MaxValue.
            return item?.FloorNumber ?? int.MaxValue;
        }
    }
}
