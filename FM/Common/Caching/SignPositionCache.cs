/*
 * Keeps sign positions in memory and splits them into three lookups: by floor, by drawing, and a
 * list of those with neither, which are read as GPS positions. Both the web service callback and
 * LoadFromCache set SignPositions and then call MakeSignPositionDictionary, which rebuilds every
 * lookup from scratch. SaveToCache and Clear work on the SQLite table of SignPositionEntry under
 * the Database lock, and Clear leaves the in-memory lookups as they are.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class SignPositionCache : ProgramCacheBase
    {
        public List<SignPosition> SignPositions { get; private set; } = new List<SignPosition>();
        private Dictionary<int, List<SignPosition>> SignPositionDict = new Dictionary<int, List<SignPosition>>();
        private List<SignPosition> SignPositionGPSList = new List<SignPosition>();
        private Dictionary<int, List<SignPosition>> FloorToSignPositionDict = new Dictionary<int, List<SignPosition>>();

        public SignPositionCache(ExtendedSQLiteConnection database) : base(database)
        {
            // ReSharper disable once UnusedVariable
            var res = Database.CreateTable<SignPositionEntry>();
        }

        protected override void LoadRemoteData()
        {
            WS.S.BeginGetSignPositions(LoadRemoteFailed, r =>
            {
                SignPositions = r;
                MakeSignPositionDictionary();
                FinishedUpdating(true);
            });
        }

        protected override void SaveToCache()
        {
            lock (Database)
            {
                Database.DeleteAll<SignPositionEntry>();
                Database.InsertAll(SignPositions.Select(x => new SignPositionEntry { Data = x }));
            }
        }

        protected override bool LoadFromCache()
        {
            lock (Database)
            {
                // The whole table is read into a list before the lock is released; the rebuild
                // then runs outside the lock.
                SignPositions = Database.Table<SignPositionEntry>().ToList().Select(x => x.Data).ToList();
            }
            MakeSignPositionDictionary();
            return SignPositions.Any();
        }

        public override void Clear()
        {
            lock (Database)
            {
                Database.DeleteAll<SignPositionEntry>();
            }
        }

        /// <summary>
        /// The floor id wins over the drawing id: an item with FloorMasterID 7 and DrawingMasterID
        /// 3 goes only into the floor list for 7. Items with neither id above zero go to the GPS
        /// list.
        /// </summary>
        private void MakeSignPositionDictionary()
        {
            SignPositionDict = new Dictionary<int, List<SignPosition>>();
            SignPositionGPSList = new List<SignPosition>();
            FloorToSignPositionDict = new Dictionary<int, List<SignPosition>>();
            foreach (var item in SignPositions)
            {
                if (item.FloorMasterID > 0)
                {
                    if (!FloorToSignPositionDict.ContainsKey(item.FloorMasterID))
                    {
                        FloorToSignPositionDict[item.FloorMasterID] = new List<SignPosition>();
                    }
                    FloorToSignPositionDict[item.FloorMasterID].Add(item);
                }
                else if (item.DrawingMasterID > 0)
                {
                    if (!SignPositionDict.ContainsKey(item.DrawingMasterID))
                    {
                        SignPositionDict[item.DrawingMasterID] = new List<SignPosition>();
                    }
                    SignPositionDict[item.DrawingMasterID].Add(item);
                }
                else
                {
                    SignPositionGPSList.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, or null rather than an empty list for a drawing with no
        /// positions.
        /// </summary>
        public List<SignPosition> GetSignPositionsForDrawing(int masterId)
        {
            if (SignPositionDict.ContainsKey(masterId))
            {
                return SignPositionDict[masterId];
            }
            return null;
        }

        /// <summary>
        /// Never null after a rebuild, but it may be empty, and it is the internal list, not a
        /// copy.
        /// </summary>
        public List<SignPosition> GetSignPositionsForGPS()
        {
            return SignPositionGPSList;
        }

        /// <summary>
        /// Like the drawing lookup, this gives null for an unknown floor and the shared internal
        /// list otherwise.
        /// </summary>
        public List<SignPosition> GetSignPositionsForFloor(int floorMasterID)
        {
            if (FloorToSignPositionDict.ContainsKey(floorMasterID))
            {
                return FloorToSignPositionDict[floorMasterID];
            }
            return null;
        }
    }
}
