/*
 * Holds the same building collections as the plain building cache but loads them in two stages
 * outside help-desk mode. When nothing is loaded yet, a position-change handler first fetches
 * buildings within 2000 m of the user for a quick start. Meanwhile a full load runs through a
 * callback-based service call and, once done, replaces the local result and blocks any later local
 * result. Help-desk mode loads the RegionId buildings directly. Initialize rebuilds all in-memory
 * collections under a static lock. SaveToCache, LoadFromCache and Clear persist, restore or delete
 * BuildingEntry rows in SQLite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using FM.Controls;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class BuildingPolygonCache : ProgramCacheBase
    {
        public BuildingPolygonCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<BuildingEntry>();
        }

        public static BuildingPolygonCache Instance;
        Dictionary<int, Building> BuildingDict = new Dictionary<int, Building>();        

        List<Building> AllBuildings { get; set; } = new List<Building>();
        List<Building> HelpDeskBuildings { get; set; } = new List<Building>();
        List<Building> AccessibleBuildings { get; set; } = new List<Building>();
        List<MapEntry> AccessibleBuildingMapEntries { get; set; } = new List<MapEntry>();
        List<MapEntry> HelpDeskBuildingMapEntries { get; set; } = new List<MapEntry>();

        public int RegionId;
        /// <summary>
        /// True from the start of FullBuildingLoad until its success callback has initialised the
        /// data.
        /// </summary>
        public bool IsStillUpdatingAllBuildings { get; set; }
        /// <summary>
        /// Set once the full list has arrived; from then on a pending radius load drops its result.
        /// </summary>
        public bool FullBuildingLoadDone { get; private set; }

        #region Remote loading
        /// <summary>
        /// Does nothing for an invalid position. Otherwise it first detaches both position
        /// handlers, so at most one radius request follows each subscription. It reports errors and
        /// signals FinishedUpdating(false) whether or not the request succeeded.
        /// </summary>
        private async void LocalBuildingLoad(GeoPosition userGeoPos)
        {

            if (LocationHelper.IsValidLocation(userGeoPos))

            {
                LocationHelper.Instance.MajorPositionChange -= Instance_MajorPositionChange;
                LocationHelper.Instance.MinorPositionChange -= Instance_MinorPositionChange;
                

                try

                {
                    int searchRadiusInMeters = 2000;

                    var r = await WS.S.GetBuildingsWithinRadiusAsync(userGeoPos.Latitude, userGeoPos.Longitude, searchRadiusInMeters);

                    List<Building> buildings = r.Buildings.Select(x => new Building(x)).ToList();

                    // The full load may have finished while this request was in flight; returning
                    // here stops the smaller nearby set from overwriting it.
                    if (FullBuildingLoadDone)
                        return;

                    Initialize(buildings);
                }
                catch (Exception ex)
                {
                    CalbedexUtil.ReportError(ex);
                }
                
                FinishedUpdating(false);
                

            }
        }

        private void Instance_MinorPositionChange(object sender, GeoPosition e)
        {
            LocalBuildingLoad(e);
        }

        private void Instance_MajorPositionChange(object sender, GeoPosition e)
        {
            LocalBuildingLoad(e);
        }

        protected override async void LoadRemoteData()
        {
            try
            {
                if (WS.IsHelpDesk)
                {
                    var r = 
                        await WS.S.GetBuildingsForHelpDeskAsync(RegionId);

                    List<Building> buildings = r.Select(x => new Building(x)).ToList();

                    Initialize(buildings);
                    FinishedUpdating(true);
                }
                else
                {

                    // Only subscribes while nothing is loaded (for example, after an empty cache
                    // load), so a cache restore that found buildings skips the nearby pre-load.
                    if (!AllBuildings.Any())
                    {
                        LocationHelper.Instance.MajorPositionChange += Instance_MajorPositionChange;
                        LocationHelper.Instance.MinorPositionChange += Instance_MinorPositionChange;
                    }
                    FullBuildingLoad();
                }
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex);
            }
        }

        /// <summary>
        /// Asynchronous through callbacks: LoadRemoteFailed handles errors, and the success lambda
        /// detaches the position handlers, installs the full list and signals
        /// FinishedUpdating(true).
        /// </summary>
        private void FullBuildingLoad()
        {
            IsStillUpdatingAllBuildings = true;
            var responseBuildings = new ResponseBuildings();
            WS.S.BeginGetBuildings(LoadRemoteFailed, (r) =>
            {
                FullBuildingLoadDone = true;
                LocationHelper.Instance.MajorPositionChange -= Instance_MajorPositionChange;
                LocationHelper.Instance.MinorPositionChange -= Instance_MinorPositionChange;

                responseBuildings.Buildings = r.Buildings;

                List<Building> buildings = responseBuildings.Buildings.Select(x => new Building(x)).ToList();
                Initialize(buildings);
                IsStillUpdatingAllBuildings = false;
                FinishedUpdating(true);

            });
        }

        #endregion

        /// <summary>
        /// Replaces every stored row with the current AllBuildings, so the table mirrors whatever
        /// Initialize last installed.
        /// </summary>
        protected override void SaveToCache()
        {
            lock (Database)
            {
                Database.DeleteAll<BuildingEntry>();
                Database.InsertAll(AllBuildings.Select(x => new BuildingEntry { Data = x }), true);
            }            
        }

        /// <summary>
        /// Raises Updating and dispatches a change before and after loading, so listeners see a
        /// busy state around the read. Returns false when no rows exist.
        /// </summary>
        protected override bool LoadFromCache()
        {
            Updating = true;
            DispatchCacheChanged();

            List<Building> r;

            lock (Database)
            {
                r = Database.Table<BuildingEntry>().ToList().Select(x => new Building(x.Data)).ToList();
            }

            Initialize(r);

            Updating = false;
            DispatchCacheChanged();

            return r.Any();
        }

        /// <summary>
        /// Static, so it is shared by every instance of this cache. It guards rebuilding in
        /// Initialize and reading in GetMapEntries.
        /// </summary>
        static object lockThis = new object();

        /// <summary>
        /// Clears memory first, then deletes the stored rows; errors from the delete are ignored.
        /// </summary>
        public override void Clear()
        {
            ClearInMemory();

            lock (Database)
            {
                try
                {
                    Database.DeleteAll<BuildingEntry>();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Unlike Clear, this leaves the database alone. Initialize uses it so that reloading does
        /// not erase stored rows.
        /// </summary>
        private void ClearInMemory()
        {
            BuildingDict = new Dictionary<int, Building>();
            lock (lockThis) AccessibleBuildingMapEntries = new List<MapEntry>();
            lock (lockThis) HelpDeskBuildingMapEntries = new List<MapEntry>();

            AllBuildings = new List<Building>();
            HelpDeskBuildings = new List<Building>();
            AccessibleBuildings = new List<Building>();
        }

        /// <summary>
        /// The whole rebuild holds lockThis. GetMapEntries takes the same lock, so it only ever
        /// sees fully built lists. A later rebuild installs new list objects instead of changing
        /// ones already handed out.
        /// </summary>
        void Initialize(List<Building> buildings)
        {
            lock (lockThis)
            {
                ClearInMemory();

                AllBuildings = buildings;

                HelpDeskBuildings = buildings.Where(x => x.ShowInHelpDesk).ToList();
                AccessibleBuildings = buildings.Where(x => x.HasAccessTo).ToList();

                lock (AccessibleBuildingMapEntries)
                lock (HelpDeskBuildingMapEntries)
                {
                    foreach (Building building in buildings)
                    {
                        // Duplicate MasterIDs keep the first building seen.
                        if (!BuildingDict.ContainsKey(building.MasterID))
                            BuildingDict[building.MasterID] = building;

                        if (building.Coordinates != null && building.Coordinates.Any())
                        {
                            var p = ToMapBuilding(building);

                            if (building.ShowInHelpDesk)
                                HelpDeskBuildingMapEntries.Add(p);

                            if (building.HasAccessTo)
                                AccessibleBuildingMapEntries.Add(p);
                        }
                    }
                }
            }
        }

        public MapEntry ToMapBuilding(Building building)
        {
            return new MapEntry(building.NameAndAlternativeName, building.MasterID, building.Coordinates.Select(x => new RalsaRo.Geometry2D.Double2(x.Latitude, x.Longitude)).ToList()) { ObjectType = CalbedexFmObjectTypeEnum.Building };
        }
        
        /// <summary>
        /// Same scan as in BuildingCache: strict threshold, first building wins on ties, null if
        /// nothing qualifies.
        /// </summary>
        public Building GetClosestBuilding(GeoPosition position, double threshold, LocationContext type)
        {
            double minDist = double.MaxValue;
            Building minDistBuilding = null;

            foreach (var building in GetBuildings(type))
            {
                double dist = position.GetDistanceTo(building.Latitude, building.Longitude);
                if (dist < minDist && dist < threshold)
                {
                    minDist = dist;
                    minDistBuilding = building;
                }
            }

            return minDistBuilding;
        }

        public double GetDistance(GeoPosition user, GeoPosition building)
        {
            // Manhattan distance in degrees, scaled to metres; 0.01° gives about 1112 m.
            return (Math.Abs(building.Latitude - user.Latitude) + Math.Abs(building.Longitude - user.Longitude)) * 60 * 1.1515 * 1.609344 * 1000;
        }

        /// <summary>
        /// Cached buildings return immediately; others are fetched but not stored. Any failure
        /// gives null.
        /// </summary>
        public async Task<Building> GetBuildingAsync(int masterId)
        {
            if (BuildingDict.ContainsKey(masterId))
                return BuildingDict[masterId];

            try
            {
                var r = await WS.S.GetBuildingUnrestrictedAsync(masterId);
                return new Building(r.Building);
            }
            catch (Exception)
            {
                return null;
            }

        }

        public Building GetBuilding(int masterId)
        {
            if (BuildingDict.ContainsKey(masterId))
                return BuildingDict[masterId];

            return null;
        }

        public Dictionary<int, Building> GetBuildingDictionary()
        {
            return BuildingDict;
        }

        public List<Building> GetBuildings(LocationContext type)
        {
            if (type == LocationContext.HelpDesk)
                return HelpDeskBuildings.ToList();

            return AccessibleBuildings.ToList();
        }

        /// <summary>
        /// Returns the stored list, not a copy, read under lockThis.
        /// </summary>
        public List<MapEntry> GetMapEntries(LocationContext type)
        {
            if (type == LocationContext.HelpDesk)
                lock (lockThis)
                if (HelpDeskBuildingMapEntries != null)
                    return HelpDeskBuildingMapEntries;

            if (type != LocationContext.HelpDesk)
                lock (lockThis)
                    if (AccessibleBuildingMapEntries != null)
                        return AccessibleBuildingMapEntries;

            return new List<MapEntry>();
        }

        /// <summary>
        /// Marks every building as help-desk, rebuilds memory, then writes the same set to SQLite.
        /// </summary>
        public void UpdateBuildings(List<BuildingInfo> objBuildings)
        {
            List<Building> buildings = objBuildings.Select(x => new Building(x)).ToList();

            foreach (var building in buildings)
                building.ShowInHelpDesk = true;

            Initialize(buildings);
            SaveToCache();
        }


    }
}
