/*
 * Caches floors from the service or from an SQLite table and indexes them two ways, by floor
 * MasterID and by building. UpdateDictionaries must run after Floors is replaced, and both load
 * paths do so. Lookups return null or an empty list for unknown IDs.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class FloorCache : ProgramCacheBase
    {
        public static FloorCache Instance;
        private List<FloorInfo> Floors { get; set; }

        private Dictionary<int, FloorInfo> FloorDictionary { get; set; } = new Dictionary<int, FloorInfo>();

        private Dictionary<int, List<FloorInfo>> BuildingToFloorDictionary { get; set; } =
            new Dictionary<int, List<FloorInfo>>();

        public FloorCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<FloorEntry>();
        }

        protected override void LoadRemoteData()
        {
            WS.S.BeginGetFloors(LoadRemoteFailed, r =>
            {
                Floors = r;
				UpdateDictionaries();
                FinishedUpdating();
            });
        }

		void UpdateDictionaries()
		{
			// Each building's list keeps the order of Floors: floors A (building 1), B (building
			// 2) and C (building 1) give 1 → [A, C] and 2 → [B].
			BuildingToFloorDictionary = new Dictionary<int, List<FloorInfo>>();
			foreach (var fl in Floors)
			{
				if (!BuildingToFloorDictionary.ContainsKey(fl.BuildingMasterId))
				{
					BuildingToFloorDictionary[fl.BuildingMasterId] = new List<FloorInfo>();
				}
				BuildingToFloorDictionary[fl.BuildingMasterId].Add(fl);
			}

			// Grouping by MasterID first keeps the first floor when an ID repeats, where
			// ToDictionary on its own would throw on the duplicate key.
			FloorDictionary =
				Floors.ToLookup(x => x.MasterID)
					.ToDictionary(x => x.Key, x => x.First());

		}

        public FloorInfo GetFloor(int floorMasterId)
        {
            if (FloorDictionary.ContainsKey(floorMasterId))
                return FloorDictionary[floorMasterId];
            return null;
        }

        public List<FloorInfo> GetFloorsForBuilding(int buildingMasterID)
        {
            if (BuildingToFloorDictionary.ContainsKey(buildingMasterID))
            {
                // Returns the stored list itself, so a caller's changes to it alter the index.
                return BuildingToFloorDictionary[buildingMasterID];
            }
            return new List<FloorInfo>();
        }

        protected override void SaveToCache()
        {
            lock (Database)
            {
                Database.DeleteAll<FloorEntry>();
                Database.InsertAll(from x in Floors select new FloorEntry { Data = x });
            }
        }

        protected override bool LoadFromCache()
        {
            Floors = GetFromListCache();
            UpdateDictionaries();
            // An empty table counts as a failed cache load.
            return Floors.Any();
        }

        List<FloorInfo> GetFromListCache()
        {
            lock (Database)
            {
                return (from x in Database.Table<FloorEntry>().ToList() select x.Data).ToList();
            }
        }

        /// <summary>
        /// Only the table is emptied; the in-memory floors and both dictionaries keep their current
        /// contents.
        /// </summary>
        public override void Clear()
        {
            lock (Database)
            {
                Database.DeleteAll<FloorEntry>();
            }
        }
    }
}
