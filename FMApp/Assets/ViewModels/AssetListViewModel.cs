/*
 * Shows a searchable, alphabetically ordered list of assets from the shared AssetListCache,
 * narrowed by a filter whose classification is set at construction. The cache holds one filter at
 * a time, so every cache and outbox handler here acts only while Cache.Filter equals this
 * instance's filter. Update claims the cache for this filter and clears the old list before
 * reloading. Each sent asset action triggers a cache update with the same arguments that
 * pull-to-refresh uses. The constructor subscribes to cache and outbox events, and those
 * subscriptions stay until DisposeViewModel is called.
 */
using System;
using System.Windows.Input;
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.ViewModels;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class AssetListViewModel : ViewModelSearchable<AssetListItem>
    {
        public event EventHandler NewAsset;

        readonly AssetFilter filter;
        readonly int classificationMasterId;

        AssetListCache Cache => UserCache.Instance.AssetListCache;

        public bool AllowAddAsset => UserCache.Instance.Settings.AllowEditBuildingParts;

        public ICommand NewAssetCommand { get; }

        Command refreshListCommand;
        public Command RefreshListCommand => refreshListCommand ?? (refreshListCommand = new Command(ExecutePullToRefresh));

        public AssetListViewModel(AssetFilter filter, int classificationMasterId, string folderName)
        {
            this.filter = filter;
            this.classificationMasterId = classificationMasterId;
            // Writes the classification into the filter object passed in, so the caller's filter
            // is changed too.
            filter.ClassificationMasterID = classificationMasterId;

            PageTitle = folderName;
            OrderBy = SortType.Alphabetical;
            RefreshCommand = new Command(() => Update());
            NewAssetCommand = new Command(() => NewAsset?.Invoke(this, EventArgs.Empty));

            Cache.CacheChanged += Cache_CacheChanged;
            Cache.StatusChanged += Cache_StatusChanged;
            Cache.Failed += Cache_StatusChanged;
            Outbox<AssetAction>.Instance.Sent += Outbox_Sent;
        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.StatusChanged -= Cache_StatusChanged;
            Cache.Failed -= Cache_StatusChanged;
            Outbox<AssetAction>.Instance.Sent -= Outbox_Sent;
        }

        /// <summary>
        /// When another list had claimed the cache, this list is emptied before reloading so
        /// results for the other filter never show. loadFromCache is passed straight through to the
        /// cache.
        /// </summary>
        public void Update(bool loadFromCache = false)
        {
            if (Cache.Filter != filter)
            {
                Cache.Filter = filter;
                SetCollectionFromList(null);
            }
            Cache.Update(loadFromCache);
            UpdateStatus();
        }

        /// <summary>
        /// Pre-fills placement from the filter's building, floor and room. The classification is
        /// set only when a positive id was given.
        /// </summary>
        public AssetMobile GetNewAsset()
        {
            var asset = RpcUtilities.GetNewAsset();
            asset.RelatedBuildingMasterID = filter.BuildingMasterId;
            asset.RelatedFloorMasterID = filter.FloorMasterId;
            asset.RelatedRoomMasterID = filter.RoomMasterId;
            if (classificationMasterId > 0)
            {
                asset.ClassificationMasterID = classificationMasterId;
            }
            return asset;
        }

        /// <summary>
        /// Sets the pulling flag and reclaims the cache filter without clearing the list, then
        /// calls Cache.Update(false, true), the same arguments Outbox_Sent uses.
        /// </summary>
        void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            Cache.Filter = filter;
            Cache.Update(false, true);
            UpdateStatus();
        }

        void Outbox_Sent(object sender, AssetAction e)
        {
            if (Cache.Filter == filter)
            {
                Cache.Update(false, true);
            }
        }

        void Cache_CacheChanged(object sender, EventArgs e)
        {
            if (Cache.Filter == filter)
            {
                SetCollectionFromList(Cache.Assets);
                UpdateStatus();
            }
        }

        void Cache_StatusChanged(object sender, EventArgs e)
        {
            if (Cache.Filter == filter)
            {
                UpdateStatus();
            }
        }

        void UpdateStatus()
        {
            UpdateNoDataWithDefaultBehaviour(Cache, L.T("No assets"));
        }

        /// <summary>
        /// Matches the search words against the title, detail and classification together.
        /// </summary>
        protected override bool IncludeItem(string searchString, AssetListItem item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Title, item.Detail, item.Classification);
        }

        protected override string GetOrderByString(AssetListItem item)
        {
            return item.Title;
        }
    }
}
