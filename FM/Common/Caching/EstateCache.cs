/*
 * Holds the estate list plus a dictionary keyed by MasterID, filled either from the service or
 * from an SQLite table through the ProgramCacheBase hooks. Initialize rebuilds the dictionary
 * whenever the list is replaced, keeping the first estate for each MasterID. When WS.IsHelpDesk is
 * set, no remote request is made.
 */
using System.Linq;
using System.Collections.Generic;
using Common.Caching;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class EstateCache : ProgramCacheBase
    {
        public static EstateCache Instance;
        private List<MobileEstate> AllEstates { get; set; } = new List<MobileEstate>();
        private Dictionary<int, MobileEstate> EstateDict = new Dictionary<int, MobileEstate>();

        public EstateCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<EstateEntry>();
        }

        protected override void LoadRemoteData()
        {
            // In help desk mode nothing is requested, and FinishedUpdating is not called from
            // here.
            if (!WS.IsHelpDesk)
                WS.S.BeginGetEstates(LoadRemoteFailed, r =>
                {
                    Initialize(r);
                    FinishedUpdating();
                });
        }

        protected override void SaveToCache()
        {
            lock (Database)
            {
                Database.DeleteAll<EstateEntry>();
                Database.InsertAll(AllEstates.Select(x => new EstateEntry() { Data = x }));
            }
        }

        protected override bool LoadFromCache()
        {
            List<MobileEstate> estates;
            lock (Database)
            {
                estates = (from x in Database.Table<EstateEntry>().ToList() select x.Data).ToList();
            }
            Initialize(estates);
            // An empty table counts as a failed cache load.
            return estates.Any();
        }

        public override void Clear()
        {
            EstateDict = new Dictionary<int, MobileEstate>();
            AllEstates = new List<MobileEstate>();
            lock (Database)
            {
                Database.DeleteAll<EstateEntry>();
            }
        }
        void Initialize(List<MobileEstate> Estates)
        {
            EstateDict = new Dictionary<int, MobileEstate>();
            AllEstates = Estates;
            // Duplicate IDs keep the first occurrence: two estates with MasterID 3 map 3 to the
            // first one, while AllEstates still holds both.
            foreach (var estate in Estates)
            {
                if (!EstateDict.ContainsKey(estate.MasterID))
                    EstateDict[estate.MasterID] = estate;
            }
        }
        public MobileEstate GetEstate(int masterId)
        {
            if (EstateDict.ContainsKey(masterId))
                return EstateDict[masterId];
            return null;
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; Initialize and Clear swap in a new dictionary,
        /// so a reference held by a caller stops reflecting later loads.
        /// </summary>
        public Dictionary<int, MobileEstate> GetEstateDictionary()
        {
            return EstateDict;
        }
        public List<MobileEstate> GetEstates()
        {
            // Returns a new list, so adding or removing items in it does not change AllEstates.
            return AllEstates.ToList();
        }
    }

    class EstateEntry : CacheEntry<MobileEstate>
    {
        public EstateEntry()
        {
        }
    }
}
