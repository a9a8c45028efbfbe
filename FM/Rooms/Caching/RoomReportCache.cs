/*
 * Caches room data in two forms: a single report plus room for the current MasterID, and a paged
 * list of rooms for a building and optional floor. Rows live in a SQLite table of RoomReportEntry.
 * In memory, three dictionaries index rooms by room, floor and building, and CurrentRooms is
 * rebuilt from them with the floor taking precedence. UpdatePlacement sets building and floor and
 * zeroes MasterID, whose setter calls Reset; LoadFromCache and LoadRemoteData then fill the state,
 * the remote path fetching room pages one after another. Database access locks on the connection,
 * while AddRooms uses a separate lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Caching;
using FM.Controls;
using FM.Service;
using SQLite;
using static FM.Rooms.Caching.RoomReportCache;
using Xamarin.Forms;

namespace FM.Rooms.Caching
{
    public class RoomReportCache : ProgramCacheBase
    {
        public static RoomReportCache Instance;

        public int BuildingMasterId
        {
            get => _BuildingMasterId;
            private set
            {
                if (_BuildingMasterId == value)
                    return;
                _BuildingMasterId = value;
            }
        }
        private int _BuildingMasterId;
        public int FloorMasterId
        {
            get => _FloorMasterId;
            private set
            {
                if (_FloorMasterId == value)
                    return;
                _FloorMasterId = value;
            }
        }
        private int _FloorMasterId;

        private DateTime TimeStamp;

        public int MasterID
        {
            get => masterID;
            set
            {
                // Only a changed ID drops the held report and room; Reset is called even when the
                // ID is unchanged.
                if (value != masterID)
                {
                    masterID = value;
                    Report = null;
                    Room = null;
                }
                this.Reset();
            }
        }
        int masterID;
        public ViewReport Report { get; private set; }
        public RoomMobile Room { get; private set; }
        private Dictionary<int, RoomMobile> AllRoomsDictionary = new Dictionary<int, RoomMobile>();
        /// <summary>
        /// Outer key is the building (or floor) master ID and inner key the room ID, so a room
        /// added again replaces its earlier entry.
        /// </summary>
        private Dictionary<int, Dictionary<int, RoomMobile>> BuildingToRoomDictionary = new Dictionary<int, Dictionary<int, RoomMobile>>();
        private Dictionary<int, Dictionary<int, RoomMobile>> FloorToRoomDictionary = new Dictionary<int, Dictionary<int, RoomMobile>>();
        private object locker = new object();
        /// <summary>
        /// Replaced with a new list rather than modified, so a caller holding an earlier list keeps
        /// it unchanged.
        /// </summary>
        public List<RoomMobile> CurrentRooms = new List<RoomMobile>();
        public RoomReportCache(ExtendedSQLiteConnection database)
			: base(database)
        {            
            // Makes sure the entry table exists before any query runs against it.
            this.Database.CreateTable<RoomReportEntry>();
        }
        public void UpdatePlacement(int buildingMasterID, int floorMasterId)
        {
            // The same building and floor keep the current rooms and report. Otherwise the list is
            // emptied and MasterID set to 0, which drops the report and calls Reset.
            if (BuildingMasterId == buildingMasterID && FloorMasterId == floorMasterId)
                return;

            BuildingMasterId = buildingMasterID;
            FloorMasterId = floorMasterId;
            CurrentRooms = new List<RoomMobile>();
            MasterID = 0;
        }

        protected override void LoadRemoteData()
        {
            Updating = true;
            // Both branches may run: the report request for MasterID and room paging for the
            // building are independent.
            if (MasterID > 0)
            {
                // The ID is captured so a reply for a report no longer selected is dropped without
                // touching Report or Room.
                int masterId = MasterID;
                WS.S.BeginGetRoomReport(masterId, this.LoadRemoteFailed, r =>
                {
                    if (masterId != MasterID)
                        return;
                    Report = r.Report;
                    Room = r.Room;
                    FinishedUpdating(true);
                });
            }
            if (BuildingMasterId > 0)
            {
                TimeStamp = DateTime.Now;
                GetRooms(0);
            }
        }

        private void GetRooms(int pageNumber)
        {
            // On Android every request uses page number -1; the follow-up call's pageNumber + 1 is
            // overwritten here as well.
            if (Device.OS == TargetPlatform.Android)
            {
                pageNumber = -1;
            }                
            // Building and floor are captured so each reply can tell whether the placement changed
            // while the request was outstanding.
            int buildingMasterId = BuildingMasterId;
            int floorMasterId = FloorMasterId;
            if (WS.IsHelpDesk)
            {
                WS.S.BeginGetRoomReportsForPlacementHelpDesk(0, buildingMasterId, floorMasterId, pageNumber, this.LoadRemoteFailed, r =>
                {
                    // Rooms are merged before the placement check, so a page for an earlier
                    // placement still lands in the dictionaries under its own floor and building.
                    AddRooms(r.Rooms);
                    // A last or empty page ends paging and completes the update. Otherwise
                    // listeners see the partial data, and the next page is requested only if
                    // building and floor are unchanged.
                    if (r.IsLastPage || r.Rooms.Count == 0)
                    {
                        FinishedUpdating(true);
                        return;
                    }
                    DispatchCacheChanged();
                    if (buildingMasterId == BuildingMasterId && floorMasterId == FloorMasterId)
                    {
                        GetRooms(pageNumber + 1);
                    }
                });
                return;
            }
            WS.S.BeginGetRoomReportsForPlacement(0, buildingMasterId, floorMasterId, pageNumber, this.LoadRemoteFailed, r =>
            {
                // Same paging loop as the help desk branch, using the non help desk service call.
                AddRooms(r.Rooms);
                if (r.IsLastPage || r.Rooms.Count == 0)
                {
                    FinishedUpdating(true);
                    return;
                }
                DispatchCacheChanged();
                if (buildingMasterId == BuildingMasterId && floorMasterId == FloorMasterId)
                {
                    GetRooms(pageNumber + 1);
                }
            });
        }
        protected override void SaveToCache()
        {
            // Goes through SaveReport, which does nothing unless MasterID, Report and Room are all
            // set.
            SaveReport(MasterID, Report, Room);
        }
        protected override bool LoadFromCache()
        {
            // A stored report for MasterID satisfies the cache and returns true without loading
            // rooms.
            if (MasterID > 0)
            {
                RoomReportEntry entry = GetEntry();
                if (entry != null)
                {
                    this.Report = entry.Data.Report;
                    this.Room = entry.Data.Room;
                    return true;
                }
            }

            // Room lists are rebuilt from stored entries, but this path always returns false.
            if (BuildingMasterId > 0)
            {
                LoadRoomsForBuildingAndFloor();
                // The floor list wins over the building list. With FloorMasterId 0 or no rooms for
                // that floor, the building's rooms are used; with neither, CurrentRooms stays as
                // it was.
                if (FloorMasterId > 0 && FloorToRoomDictionary.ContainsKey(FloorMasterId))
                {
                    CurrentRooms = FloorToRoomDictionary[FloorMasterId].Values.ToList();
                }
                else if (BuildingMasterId > 0 && BuildingToRoomDictionary.ContainsKey(BuildingMasterId))
                {
                    CurrentRooms = BuildingToRoomDictionary[BuildingMasterId].Values.ToList();
                }
            }
            return false;
        }
        public void LoadRoomsForBuildingAndFloor()
        {            
            List<RoomReportEntry> rooms = new List<RoomReportEntry>();
            // Only the table read holds the database lock; indexing runs after it is released.
            lock (this.Database)
            {
                if (this.Database?.Table<RoomReportEntry>() == null)
                    return;
                rooms = this.Database.Table<RoomReportEntry>().ToList();
            }
            foreach (var entry in rooms)
            {
                // Entries without data or room are skipped, and rooms are keyed by the room's own
                // MasterID.
                if (entry?.Data?.Room != null)
                {
                    var data = entry.Data;
                    AllRoomsDictionary[data.Room.MasterID] = data.Room;
                    if (!FloorToRoomDictionary.ContainsKey(data.Room.FloorMasterId))
                    {
                        FloorToRoomDictionary[data.Room.FloorMasterId] = new Dictionary<int, RoomMobile>();
                    }
                    FloorToRoomDictionary[data.Room.FloorMasterId][data.Room.MasterID] = data.Room;

                    if (!BuildingToRoomDictionary.ContainsKey(data.Room.BuildingMasterId))
                    {
                        BuildingToRoomDictionary[data.Room.BuildingMasterId] = new Dictionary<int, RoomMobile>();
                    }
                    BuildingToRoomDictionary[data.Room.BuildingMasterId][data.Room.MasterID] = data.Room;                        
                }
            }
        }
        public override void Clear()
        {
            lock (this.Database)
            {
                // Removes stored rows only; the in-memory dictionaries and CurrentRooms are not
                // changed here.
                this.Database.DeleteAll<RoomReportEntry>();
            }
        }
        private void AddRooms(IEnumerable<RoomReport> roomReports)
        {
            // Serializes dictionary updates and the CurrentRooms rebuild between callers of
            // AddRooms.
            lock (locker) {
                foreach (var report in roomReports)
                {
                    // Keyed by the report's MasterID, whereas LoadRoomsForBuildingAndFloor keys by
                    // the room's MasterID.
                    AllRoomsDictionary[report.MasterID] = report.Room;
                    if (!FloorToRoomDictionary.ContainsKey(report.Room.FloorMasterId))
                    {
                        FloorToRoomDictionary[report.Room.FloorMasterId] = new Dictionary<int, RoomMobile>();
                    }
                    FloorToRoomDictionary[report.Room.FloorMasterId][report.MasterID] = report.Room;

                    if (!BuildingToRoomDictionary.ContainsKey(report.Room.BuildingMasterId))
                    {
                        BuildingToRoomDictionary[report.Room.BuildingMasterId] = new Dictionary<int, RoomMobile>();
                    }
                    BuildingToRoomDictionary[report.Room.BuildingMasterId][report.MasterID] = report.Room;

                }
                // CurrentRooms is rebuilt after each page with the same floor-then-building
                // precedence as LoadFromCache, even when the page was empty.
                if (FloorMasterId > 0 && FloorToRoomDictionary.ContainsKey(FloorMasterId))
                {
                    CurrentRooms = FloorToRoomDictionary[FloorMasterId].Values.ToList();
                }
                else if (BuildingMasterId > 0 && BuildingToRoomDictionary.ContainsKey(BuildingMasterId))
                {
                    CurrentRooms = BuildingToRoomDictionary[BuildingMasterId].Values.ToList();
                }
            }

        }
        public void PersistRooms(List<RoomReport> rooms)
        {
            lock (this.Database) {
                
                // Rows with the same MasterIDs are deleted first, so persisting a room again
                // replaces its row instead of adding a second one.
                var masterIDs = rooms.Select(r => r.MasterID);
                this.Database.Table<RoomReportEntry>().Delete(x => masterIDs.Contains(x.MasterID));
                var entries = rooms.Select(x => new RoomReportEntry { MasterID = x.MasterID, Data = new RoomReportData { Report = x.Report, Room = x.Room } });
                this.Database.InsertAll(entries, true);
            }
        }
        public void SaveReport(int masterID, ViewReport report, RoomMobile Room)
        {
            // A zero ID or a missing report or room is ignored, so an incomplete result never
            // overwrites a stored entry.
            if (masterID == 0 || report == null || Room == null)
            {
                return;
            }
            lock (this.Database)
            {
                // GetEntry matches on the MasterID property and takes the database lock again.
                // Monitor locks are re-entrant on the same thread, so the nested lock does not
                // block.
                var entry = GetEntry();
                if (entry != null)
                {
                    entry.Data.Report = report;
                    entry.Data.Room = Room;
                    entry.ResetSerialized();
                    this.Database.Update(entry);
                }
                else
                {
                    entry = new RoomReportEntry { MasterID = masterID, Data = new RoomReportData { Report = report, Room = Room } };
                    this.Database.Insert(entry);
                }                
            }
        }
        private RoomReportEntry GetEntry()
        {
            lock (this.Database)
            {
                // First row whose MasterID equals the cache's current MasterID, or null when none
                // is stored.
                return this.Database.Table<RoomReportEntry>().FirstOrDefault(x => x.MasterID == this.MasterID);
            }
        }
        public RoomMobile GetRoom(int masterId)
        {
            // Looks only in memory and returns null for a room not yet loaded from cache or
            // service.
            if (AllRoomsDictionary.ContainsKey(masterId)){
                return AllRoomsDictionary[masterId];
            }
            return null;
        }
        public async Task<RoomMobile> GetRoomAsync(int masterId)
        {
            // A memory hit avoids the service call; otherwise the room is fetched remotely and any
            // exception yields null.
            if (AllRoomsDictionary.ContainsKey(masterId))
            {
                return AllRoomsDictionary[masterId];
            }
            try
            {
                return await WS.S.GetRoomUnrestrictedAsync(masterId);
            }
            catch (Exception)
            {
                
                return null;
            }
        }
    }
    /// <summary>
    /// Table row in which MasterID identifies the report and the CacheEntry base carries the report
    /// and room payload.
    /// </summary>
    class RoomReportEntry : CacheEntry<RoomReportData>
    {
        public int ObjectType { get; set; }
        public int MasterID { get; set; }
    }
    class RoomReportData
    {
        public ViewReport Report { get; set; }
        public RoomMobile Room { get; set; }
    }
}
