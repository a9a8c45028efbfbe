/*
 * Holds lots in memory for lookup by id, by map point and by distance, and fills them from a web
 * service call or from the SQLite table of LotEntry. Every load ends in MakeLotDictionary, which
 * resets all in-memory collections and rebuilds the full and help-desk lists, the id dictionary
 * and the map entries together under the Database lock. GetLots and GetMapEntries pick the
 * help-desk set or the full set by LocationContext and return copies of the lists. Lot extends
 * LotMobile with display properties and has a copy constructor that wraps service or cached data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Controls;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class LotCache : ProgramCacheBase
    {
        public static LotCache Instance;

        /// <summary>
        /// Only the help-desk request uses this region id, so it has to be set before a help-desk
        /// load.
        /// </summary>
        public int RegionId;

        private List<Lot> AllLots { get; set; } = new List<Lot>();
        private List<Lot> HelpDeskLots { get; set; } = new List<Lot>();

        private List<MapEntry> AllMapEntries { get; set; } = new List<MapEntry>();
        private List<MapEntry> HelpDeskMapEntries { get; set; } = new List<MapEntry>();

        private Dictionary<int, Lot> LotDictionary;

        public LotCache(ExtendedSQLiteConnection database) : base(database)
        {
            // ReSharper disable once UnusedVariable
            var res = Database.CreateTable<LotEntry>();
        }

        protected override void LoadRemoteData()
        {

            if (WS.IsHelpDesk)
            {
                WS.S.BeginGetLotsForHelpDesk(RegionId, LoadRemoteFailed, r =>
                {
                    MakeLotDictionary(r.Select(x => new Lot(x)).ToList());
                    FinishedUpdating(true);
                });
            }
            else
            {
                WS.S.BeginGetLotsForFM(LoadRemoteFailed, r =>
                {
                    MakeLotDictionary(r.Select(x => new Lot(x)).ToList());
                    FinishedUpdating(true);
                });
            }
        }

        /// <summary>
        /// When MasterIDs are duplicated, the dictionary keeps the first lot, while both lists and
        /// the map entries keep every copy. AllLots is sorted by MasterID, but HelpDeskLots keeps
        /// the input order. A lot gets a map entry only when it has coordinates, and the same
        /// MapEntry instance is shared by both entry lists.
        /// </summary>
        private void MakeLotDictionary(List<Lot> lots)
        {
            lock (Database)
            {
                // Resetting first means null or empty input leaves empty lists and an empty,
                // non-null dictionary.
                ClearInMemory();

                if (lots == null || !lots.Any())
                {
                    return;
                }

                AllLots = lots.OrderBy(x => x.MasterID).ToList();

                HelpDeskLots = lots.Where(x => x.ShowInHelpDesk).ToList();

                foreach (var lot in lots)
                {
                    if (!LotDictionary.ContainsKey(lot.MasterID))
                    {
                        LotDictionary[lot.MasterID] = lot;
                    }

                    if (lot.Coordinates != null && lot.Coordinates.Any())
                    {
                        var entry = ToMapLot(lot);

                        if (lot.ShowInHelpDesk)
                        {
                            HelpDeskMapEntries.Add(entry);
                        }
                        AllMapEntries.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// The copy lets callers change the returned list without touching the cache; the Lot
        /// objects themselves are shared.
        /// </summary>
        public List<Lot> GetLots(LocationContext context)
        {
            if (context == LocationContext.HelpDesk)
            {
                return HelpDeskLots.ToList();
            }

            return AllLots.ToList();
        }

        public List<MapEntry> GetMapEntries(LocationContext context)
        {
            if (context == LocationContext.HelpDesk)
            {
                return HelpDeskMapEntries.ToList();
            }

            return AllMapEntries.ToList();
        }

        public MapEntry ToMapLot(Lot lot)
        {
            return new MapEntry(lot.Name, lot.MasterID, lot.Coordinates.Select(x => new Double2(x.Latitude, x.Longitude)).ToList())
            {
                ObjectType = CalbedexFmObjectTypeEnum.Lot
            };
        }

        protected override void SaveToCache()
        {
            lock (Database)
            {
                Database.DeleteAll<LotEntry>();
                Database.InsertAll(AllLots.Select(x => new LotEntry { Data = x }));
            }
        }

        protected override bool LoadFromCache()
        {
            List<Lot> lots;
            lock (Database)
            {
                // The lock covers only the read; MakeLotDictionary takes the lock again for the
                // rebuild.
                lots = Database.Table<LotEntry>().ToList().Select(x => new Lot(x.Data)).ToList();
            }
            MakeLotDictionary(lots);
            return AllLots.Any();
        }

        public override void Clear()
        {
            ClearInMemory();

            lock (Database)
            {
                Database.DeleteAll<LotEntry>();
            }
        }

        private void ClearInMemory()
        {
            AllLots = new List<Lot>();
            HelpDeskLots = new List<Lot>();
            LotDictionary = new Dictionary<int, Lot>();
            AllMapEntries = new List<MapEntry>();
            HelpDeskMapEntries = new List<MapEntry>();
        }

        public Lot GetLot(int lotMasterID)
        {
            if (LotDictionary.ContainsKey(lotMasterID))
            {
                return LotDictionary[lotMasterID];
            }

            return null;
        }

        /// <summary>
        /// Collects every lot whose polygon contains pos. With several hits, as with nested lots,
        /// the one with the smallest absolute area wins, so a lot of area 120 inside one of area
        /// 500 is chosen. No hit returns null, and when areas are equal the first one found stays.
        /// </summary>
        public Lot GetLotFromPoint(Double2 pos)
        {
            if (LotDictionary == null)
                return null;

            var list = new List<Lot>();
            foreach (var candidate in LotDictionary.Values)
            {
                var points = candidate.Coordinates?.Select(c => new Double2(c.Latitude, c.Longitude)).ToList();
                if (points != null)
                {
                    if (Tools2D.PointPolygonIntersection(pos, points))
                    {
                        list.Add(candidate);
                    }
                }
            }

            if (list.Count == 1)
            {
                return list.First();
            }

            var smallestArea = double.MaxValue;
            Lot lot = null;
            foreach (var candidate in list)
            {
                var points = candidate.Coordinates?.Select(c => new Double2(c.Latitude, c.Longitude)).ToList();
                // Math.Abs makes the comparison go by size, whatever sign Area2D returns.
                var area = Math.Abs(Tools2D.Area2D(points));
                if (area < smallestArea)
                {
                    smallestArea = area;
                    lot = candidate;
                }
            }
            return lot;
        }

        /// <summary>
        /// Measures the distance to each lot's Latitude and Longitude, not to its polygon, and
        /// accepts only lots strictly closer than threshold. With a threshold of 100 and lots at
        /// 150, 80 and 50, the lot at 50 is returned; if none is within range, the result is null.
        /// </summary>
        public Lot GetClosestLot(GeoPosition position, double threshold, LocationContext context)
        {
            var closestDist = double.MaxValue;
            Lot lot = null;
            foreach (var candidate in GetLots(context))
            {
                var dist = position.GetDistanceTo(candidate.Latitude, candidate.Longitude);
                if (dist < closestDist && dist < threshold)
                {
                    closestDist = dist;
                    lot = candidate;
                }
            }
            return lot;
        }

    }

    public class LotEntry : CacheEntry<Lot>
    {
    }

    public class Lot : LotMobile
    {
        public string NameAndAlternativeName;

        public GeoPosition Center => new GeoPosition(Latitude, Longitude);

        /// <summary>
        /// Gives an empty string when the saved position isn't available, so nothing is shown
        /// instead of a distance.
        /// </summary>
        public string Distance
        {
            get
            {
                var pos = LocationHelper.SavedPosition;
                if (pos.IsAvailable)
                {
                    return pos.GetDistanceString(Latitude, Longitude);
                }
                return "";
            }
        }

        public string Address => EstateName;

        public string CombinedLocationEstate
        {
            get
            {
                return LocationName;
            }
        }

        public Lot()
        { }
        /// <summary>
        /// Coordinates is assigned, not copied, so the new Lot shares it with the source;
        /// NameAndAlternativeName starts as just the Name.
        /// </summary>
        public Lot(LotMobile l)
        {
            MasterID = l.MasterID;
            Name = l.Name;
            EstateName = l.EstateName;
            Coordinates = l.Coordinates;
            LocationName = l.LocationName;
            Latitude = l.Latitude;
            Longitude = l.Longitude;
            AvailableTopicMasterIds = l.AvailableTopicMasterIds;
            AvailableProjectMasterIds = l.AvailableProjectMasterIds;
            AvailableAccountMasterIds = l.AvailableAccountMasterIds;
            NameAndAlternativeName = l.Name;
            ShowInHelpDesk = l.ShowInHelpDesk;
        }
    }
}
