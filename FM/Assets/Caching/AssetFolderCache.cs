/*
 * Caches asset folders for a building, floor and room filter in SQLite rows tagged with those
 * three ids. Replacing Filter empties Folders and calls Reset. While no building is selected, both
 * the remote load and the cache load are skipped. SaveToCache replaces only the rows for the
 * current id triple, and LoadFromCache picks them back out in memory.
 */
using Common.Caching;
using FM.Service;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FM.Assets.Caching {
    public class AssetFolderCache : ProgramCacheBase {
        AssetFilter _Filter = new AssetFilter();
        public AssetFilter Filter {
            get { return _Filter; }
            set {
                // The folders for the old filter are dropped so they are never shown under the new
                // one.
                _Filter = value;
                Folders = new List<AssetFolder>();
                Reset();
            }
        }
        public int FilterBuildingMasterId {
            // Reads as 0 when Filter is null. The setters have no null guard and write into the
            // current Filter without clearing Folders.
            get { return Filter?.BuildingMasterId ?? 0; }
            set { Filter.BuildingMasterId = value; }
        }

        public int FilterRoomMasterId {
            get { return Filter?.RoomMasterId ?? 0; }
            set { Filter.RoomMasterId = value; }
        }

        public List<AssetFolder> Folders { get; private set; } = new List<AssetFolder>();

        public AssetFolderCache(ExtendedSQLiteConnection database) : base(database) {
            database.CreateTable<AssetFolderEntry>();
        }

        override protected void LoadRemoteData() {
            // A building id of 0 counts as "none chosen": the update finishes at once with no
            // service call and Folders unchanged.
            if (FilterBuildingMasterId == 0) {
                FinishedUpdating();
                return;
            }

            WS.S.BeginGetAssetFolders(Filter, LoadRemoteFailed, r => {
                Folders = r;
                FinishedUpdating();
            });
        }

        public override void Clear() {
            lock (Database) {
                Database.DeleteAll<AssetFolderEntry>();
            }
        }

        protected override void SaveToCache() {
            lock (Database) {
                // Deleting by the exact triple keeps rows for other building, floor and room
                // combinations. For example, saving for (5, 2, 0) leaves the rows for (5, 0, 0) in
                // place.
                Database.Table<AssetFolderEntry>().Delete(x => x.BuildingMasterId == Filter.BuildingMasterId && x.FloorMasterId == Filter.FloorMasterId && x.RoomMasterId == Filter.RoomMasterId);
                Database.InsertAll(Folders.Select(x => new AssetFolderEntry { BuildingMasterId = Filter.BuildingMasterId, FloorMasterId = Filter.FloorMasterId, RoomMasterId = Filter.RoomMasterId, Data = x }));
            }
        }

        protected override bool LoadFromCache() {
            if (FilterBuildingMasterId == 0) {
                return false;
            }

            lock (Database) {
                // Every row is read and then filtered with EqualToFilter. An empty match returns
                // false, so an empty cached result counts as a miss.
                var entries = Database.Table<AssetFolderEntry>().ToList();
                Folders = entries.Where(EqualToFilter).Select(x => x.Data).ToList();
                return Folders.Any();
            }
        }

        bool EqualToFilter(AssetFolderEntry entry) {
            // All three ids must match, so an entry saved for (5, 0, 0) matches only a filter of
            // building 5 with floor and room both 0.
            return entry.BuildingMasterId == Filter.BuildingMasterId && entry.FloorMasterId == Filter.FloorMasterId && entry.RoomMasterId == Filter.RoomMasterId;
        }
    }

    public class AssetFolderEntry : CacheEntry<AssetFolder> {
        public int BuildingMasterId { get; set; }
        public int FloorMasterId { get; set; }
        public int RoomMasterId { get; set; }
    }
}
