/*
 * Keeps the buildings the user can see in memory, indexed by master ID and split into help-desk
 * and accessible lists, with map shapes for those that have coordinates. Data comes from a web
 * service call (LoadRemoteData) or from SQLite rows (LoadFromCache). Both feed Initialize, which
 * rebuilds every list and the dictionary together. Lookups, nearest-building search and map-entry
 * queries then read that state. Building wraps the service's BuildingInfo and adds display helpers
 * for distance, centre point and estate/location text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Models;
using FM.Controls;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class BuildingCache : ProgramCacheBase
    {
        public BuildingCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<BuildingEntry>();
        }

        public static BuildingCache Instance;
        /// <summary>
        /// Keyed by MasterID; if several buildings share an ID, Initialize keeps the first one it
        /// meets.
        /// </summary>
        Dictionary<int, Building> BuildingDict = new Dictionary<int, Building>();        

        List<Building> AllBuildings { get; set; } = new List<Building>();
        List<Building> HelpDeskBuildings { get; set; } = new List<Building>();
        List<Building> AccessibleBuildings { get; set; } = new List<Building>();
        /// <summary>
        /// Both map-entry lists hold only buildings whose Coordinates list is non-null and
        /// non-empty, so they can be shorter than the matching building lists.
        /// </summary>
        List<MapEntry> AccessibleBuildingMapEntries { get; set; } = new List<MapEntry>();
        List<MapEntry> HelpDeskBuildingMapEntries { get; set; } = new List<MapEntry>();

        public int RegionId;

        #region Remote loading        

        /// <summary>
        /// In help-desk mode it fetches the buildings of RegionId; otherwise it fetches all
        /// buildings without polygons. On any exception nothing is reported, the in-memory state is
        /// left as it was, and FinishedUpdating is not called.
        /// </summary>
        protected override async void LoadRemoteData()
        {
            try
            {
                List<Building> buildings;

                if (WS.IsHelpDesk)
                {
                    var r = await WS.S.GetBuildingsForHelpDeskAsync(RegionId);
                    buildings = r.Select(x => new Building(x)).ToList();
                }                
                else
                {
                    var r = await WS.S.GetBuildingsWithoutPolygonsAsync();
                    buildings = r.Buildings.Select(x => new Building(x)).ToList();
                }

                // Initialize runs before FinishedUpdating so that listeners notified of the update
                // already see the new lists.
                Initialize(buildings);
                FinishedUpdating(true);
            }
            catch (Exception) { }            
        }

        #endregion

        protected override void SaveToCache()
        {


        }

        /// <summary>
        /// Returns false when the table holds no rows. Initialize still runs in that case and
        /// empties the in-memory state.
        /// </summary>
        protected override bool LoadFromCache()
        {
            List<Building> r;

            lock (Database)
            {
                r = Database.Table<BuildingEntry>().ToList().Select(x => new Building(x.Data)).ToList();
            }

            Initialize(r);
            return r.Any();
        }

        /// <summary>
        /// Resets only the in-memory collections; the BuildingEntry table is left untouched.
        /// </summary>
        public override void Clear()
        {
            BuildingDict = new Dictionary<int, Building>();
            lock (AccessibleBuildingMapEntries) AccessibleBuildingMapEntries = new List<MapEntry>();
            lock (HelpDeskBuildingMapEntries) HelpDeskBuildingMapEntries = new List<MapEntry>();

            AllBuildings = new List<Building>();
            HelpDeskBuildings = new List<Building>();
            AccessibleBuildings = new List<Building>();
        }

        /// <summary>
        /// Rebuilds all derived collections from one list. A building can appear in both the
        /// help-desk and the accessible list, or in neither.
        /// </summary>
        void Initialize(List<Building> buildings)
        {
            Clear();

            AllBuildings = buildings;

            HelpDeskBuildings = buildings.Where(x => x.ShowInHelpDesk).ToList();
            AccessibleBuildings = buildings.Where(x => x.HasAccessTo).ToList();

            lock (AccessibleBuildingMapEntries)
            lock (HelpDeskBuildingMapEntries)
            {
                foreach (Building building in buildings)
                {
                    if (!BuildingDict.ContainsKey(building.MasterID))
                        BuildingDict[building.MasterID] = building;

                    if (building.Coordinates != null && building.Coordinates.Any())
                    {
                        // A building that is in both groups gets one MapEntry object, shared by
                        // both lists.
                        var p = ToMapBuilding(building);

                        if (building.ShowInHelpDesk)
                            HelpDeskBuildingMapEntries.Add(p);

                        if (building.HasAccessTo)
                            AccessibleBuildingMapEntries.Add(p);
                    }
                }
            }
        }

        public MapEntry ToMapBuilding(Building building)
        {
            // Turns each coordinate into a Double2 built in (latitude, longitude) order and tags
            // the entry as a building. Initialize calls it only when Coordinates has at least one
            // point.
            return new MapEntry(building.NameAndAlternativeName, building.MasterID, building.Coordinates.Select(x => new RalsaRo.Geometry2D.Double2(x.Latitude, x.Longitude)).ToList()) { ObjectType = CalbedexFmObjectTypeEnum.Building };
        }
        
        /// <summary>
        /// Linear scan for the building nearest to the position, counting only distances strictly
        /// below threshold. Ties keep the earlier building. Returns null if the list is empty or
        /// nothing falls under the threshold.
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

        /// <summary>
        /// Adds the absolute latitude and longitude differences in degrees, then scales them:
        /// degrees to nautical miles (×60), to statute miles (×1.1515), to km (×1.609344), to
        /// metres (×1000). For example, a latitude gap of 0.01° and no longitude gap gives 0.6 nmi,
        /// about 0.691 mi, about 1.112 km, about 1112 m.
        /// </summary>
        public double GetDistance(GeoPosition user, GeoPosition building)
        {
            return (Math.Abs(building.Latitude - user.Latitude) + Math.Abs(building.Longitude - user.Longitude)) * 60 * 1.1515 * 1.609344 * 1000;
        }

        /// <summary>
        /// Falls back to the service when the ID is not in the dictionary. The fetched building is
        /// not added to the dictionary, so later calls fetch it again. Any failure yields null.
        /// </summary>
        public async System.Threading.Tasks.Task<Building> GetBuildingAsync(int masterId)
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

        /// <summary>
        /// Returns the live dictionary; Initialize and Clear replace it with a new instance rather
        /// than changing the one already returned.
        /// </summary>
        public Dictionary<int, Building> GetBuildingDictionary()
        {
            return BuildingDict;
        }

        /// <summary>
        /// Returns a copy, so callers may modify it. Every context other than HelpDesk gets the
        /// accessible buildings.
        /// </summary>
        public List<Building> GetBuildings(LocationContext type)
        {
            if (type == LocationContext.HelpDesk)
                return HelpDeskBuildings.ToList();

            return AccessibleBuildings.ToList();
        }

        /// <summary>
        /// Unlike GetBuildings, this returns the stored list itself, not a copy.
        /// </summary>
        public List<MapEntry> GetMapEntries(LocationContext type)
        {
            if (type == LocationContext.HelpDesk)
                lock (HelpDeskBuildingMapEntries)
                if (HelpDeskBuildingMapEntries != null)
                    return HelpDeskBuildingMapEntries;

            if (type != LocationContext.HelpDesk)
                lock (AccessibleBuildingMapEntries)
                    if (AccessibleBuildingMapEntries != null)
                        return AccessibleBuildingMapEntries;

            return new List<MapEntry>();
        }

        /// <summary>
        /// Every incoming building is forced into help-desk mode, so after Initialize all of them
        /// appear in the help-desk list and map entries.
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

    /// <summary>
    /// SQLite row type whose Data holds one BuildingInfo; both caches use it.
    /// </summary>
    class BuildingEntry : CacheEntry<BuildingInfo>
    {

    }

    public class Building : BuildingInfo
    {
        public string Distance
        {
            get
            {
                GeoPosition pos = global::Common.Utilities.LocationHelper.SavedPosition;

                // Gives an empty string when no saved position is available.
                return pos.IsAvailable ? pos.GetDistanceString(Latitude, Longitude) : string.Empty;
            }
        }

        public GeoPosition Center
        {
            get
            {
                return new GeoPosition(Latitude, Longitude);
            }
        }

        public string CombinedLocationEstate
        {
            get
            {

                // For example, estate "A" and location "B" give "A (B)".
                return EstateName+" ("+LocationName+")";

            }

        }

        public Building()
        {
            
        }

        public Building(BuildingInfo b)
        {
            ContainsRooms = b.ContainsRooms;
            Address = b.Address;
            AvailableTopicMasterIds = b.AvailableTopicMasterIds;
            AvailableAccountMasterIds=b.AvailableAccountMasterIds;
            AvailableProjectMasterIds=b.AvailableProjectMasterIds;
            Coordinates=b.Coordinates;
            Detail=b.Detail;
            EstateName=b.EstateName;
            Latitude=b.Latitude;
            LocationName=b.LocationName;
            Longitude=b.Longitude;
            MasterID=b.MasterID;
            Name=b.Name;
            // A null or whitespace combined name falls back to Name, so map entries always get
            // some label when Name is set.
            NameAndAlternativeName = string.IsNullOrWhiteSpace(b.NameAndAlternativeName) ? b.Name : b.NameAndAlternativeName;
            HasAccessTo=b.HasAccessTo;
            ShowInHelpDesk=b.ShowInHelpDesk;
            Has3D=b.Has3D;
            BIM_BuildingBaseID=b.BIM_BuildingBaseID;
            RelatedRegionIDs=b.RelatedRegionIDs;
            HasAccessTo=b.HasAccessTo;
            ImageURL=b.ImageURL;
            LayerData=b.LayerData;
            RelatedSuppliersContactPersonMasterIDs=b.RelatedSuppliersContactPersonMasterIDs;
            RelatedContactPersonMasterIDs=b.RelatedContactPersonMasterIDs;
        }
    }
}
