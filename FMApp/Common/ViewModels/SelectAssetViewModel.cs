/*
 * Lists the assets of a building or room so the user can pick one, with AssetMasterID marking the
 * current choice. The constructor stores the IDs and loads immediately through WS.S. Results
 * become AssetListItem rows, with the matching one checked and a "No asset" row at the top.
 * Searching matches name and detail, and the sort key keeps the "No asset" row first.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;

namespace FMApp.Common.ViewModels
{
    public class SelectAssetViewModel : ViewModelSearchable<AssetListItem>
    {
        public int BuildingMasterID
        {
            get { return _BuildingMasterID; }
            set
            {
                if (_BuildingMasterID == value)
                    return;

                _BuildingMasterID = value;
                OnPropertyChanged("BuildingMasterID");
            }
        }
        private int _BuildingMasterID;

        public int RoomMasterID
        {
            get { return _RoomMasterID; }
            set
            {
                if (_RoomMasterID == value)
                    return;

                _RoomMasterID = value;
                OnPropertyChanged("RoomMasterID");
            }
        }
        private int _RoomMasterID;

        public int AssetMasterID
        {
            get { return _AssetMasterID; }
            set
            {
                if (_AssetMasterID == value)
                    return;

                _AssetMasterID = value;
                OnPropertyChanged("AssetMasterID");
            }
        }
        private int _AssetMasterID;

        public SelectAssetViewModel(int buildingMasterId, int roomMasterId, int assetMasterId)
        {
            this.BuildingMasterID = buildingMasterId;
            this.RoomMasterID = roomMasterId;
            this.AssetMasterID = assetMasterId;

            this.PageTitle = L.T("Select asset");
            this.NoData = false;

            this.LoadData();
            
        }

        void LoadData()
        {
            // The service is only skipped when both the building and the room ID are 0; either ID
            // on its own is enough to query.
            if (BuildingMasterID == 0 && RoomMasterID == 0)
            {
                NoDataText = Language.Translate("No building selected");
                NoData = true;
                return;
            } 

            this.NoDataText = Language.Translate("The room has no assets");
            IsBusy = true;

            try
            {
                WS.S.BeginGetBuildingParts(this.BuildingMasterID, this.RoomMasterID, (ex, xml) =>
                {
                    // On failure only the busy flag is cleared; Items and NoData keep their
                    // previous values.
                    IsBusy = false;
                }, (result) =>
                {
                    // Only the asset whose MasterID equals AssetMasterID starts checked.
                    var s = new ObservableCollection<AssetListItem>(result.Select(x => AssetListItem.From(x, x.MasterID == AssetMasterID)));

                    // The "No asset" row, with MasterID 0, is added only when the service returned
                    // assets. It is checked when AssetMasterID is 0, so an empty result still
                    // shows no rows and NoData.
                    if (s.Any())
                        s.Insert(0, new AssetListItem() { MasterID = 0, Name = Language.Translate("No asset"), Checked = AssetMasterID == 0 });

                    Items = s;
                    IsBusy = false;
                    NoData = !s.Any();
                });
            }
            catch
            {
            }
        }

        protected override bool IncludeItem(string searchString, AssetListItem item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Name, item.Detail);
        }

        protected override string GetOrderByString(AssetListItem item)
        {
            // The "No asset" row is recognised by its translated name and given the key "0",
            // placing it ahead of names that sort after "0". An asset actually named the same gets
            // the same key.
            if( item.Name == Language.Translate("No asset") )
            {
                return "0";
            }
            return item.Name;
        }
    }
}
