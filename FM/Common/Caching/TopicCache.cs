/*
 * Holds topics fetched from a web service and indexes them by building, lot, room category and
 * asset classification, so callers can ask which topics apply to an object. LoadRemoteData picks
 * the helpdesk or the standard fetch, and its callback hands the result to UpdateTopics.
 * UpdateTopics clears every index and the SQLite table, rebuilds the indexes and writes the topics
 * back as TopicEntry rows. LoadFromCache sends stored rows down the same path unless the Updating
 * flag shows a rebuild is running. The room and asset lookups merge global topics with category-
 * or classification-specific ones, then keep only topics valid for the building when a positive
 * building id is given.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using SQLite;
using FM.Service;
using FFImageLoading;
using System;

namespace FM.Common.Caching
{
    public class TopicCache : ProgramCacheBase
    {
        public static TopicCache Instance;
        /// <summary>
        /// Keyed by MasterId; the first topic seen with an id wins and later duplicates are dropped
        /// with all their relations.
        /// </summary>
        public Dictionary<int, TopicMobile> TopicMobileDict { get; set; }
        public List<TopicMobile> GlobalLotTopics { get; set; }
        public List<TopicMobile> GlobalRoomTopics { get; set; }
        public List<TopicMobile> GlobalAssetTopics { get; set; }
        /// <summary>
        /// Ids of topics flagged valid for all buildings; GetValidTopicsForBuilding merges them
        /// into every building's list.
        /// </summary>
        public List<int> TopicIdsValidForAllBuildings { get; set; }
        /// <summary>
        /// Building id to the topic ids restricted to that building; topics valid everywhere are
        /// kept only in TopicIdsValidForAllBuildings.
        /// </summary>
        public Dictionary<int, List<int>> BuildingToValidTopics { get; set; }
        public Dictionary<string, List<TopicMobile>> ClassificationNameToTopicMobileDict { get; set; }
        public Dictionary<int, List<TopicMobile>> ClassificationIdToTopicMobileDict { get; set; }
        public Dictionary<string, List<TopicMobile>> RoomCategoryToTopicMobileDict { get; set; }
        public Dictionary<int, List<TopicMobile>> LotMasterIdToTopicMobileDict { get; set; }
        public TopicCache(ExtendedSQLiteConnection database)
            : base(database)
        {
            // Makes sure the table for stored topics exists before any save or load touches it.
            Database.CreateTable<TopicEntry>();
        }
        protected override void LoadRemoteData()
        {
            // The helpdesk fetch replaces the standard one, and the return keeps both from
            // running; either callback rebuilds the indexes and then signals FinishedUpdating.
            if (WS.IsHelpDesk)
            {
                WS.S.BeginGetTopicsHelpdesk(LoadRemoteFailed, (r) =>
                {

                    UpdateTopics(r);
                    FinishedUpdating();
                });
                return;
            }

            WS.S.BeginGetTopicsNew(LoadRemoteFailed, (r) =>
            {

                UpdateTopics(r);
                FinishedUpdating();
            });
        }

        /// <summary>
        /// Example: a topic with MasterId 7 valid for buildings 3 and 5 gives
        /// BuildingToValidTopics[3] = [7] and [5] = [7]; with ValidForAllBuildings set it goes only
        /// into TopicIdsValidForAllBuildings.
        /// </summary>
        public void UpdateTopics(IEnumerable<TopicMobile> TopicMobiles)
        {
            Updating = true;
            // Clear swaps every collection for a new empty one and deletes the stored rows, so the
            // rebuild starts from nothing; SaveToCache below writes the rows back.
            this.Clear();

            foreach (var i in TopicMobiles)
            {
                if (!TopicMobileDict.ContainsKey(i.MasterId))
                {
                    TopicMobileDict.Add(i.MasterId, i);
                    this.AddRelations(i);
                    if (i.ValidForAllBuildings)
                    {
                        TopicIdsValidForAllBuildings.Add(i.MasterId);
                    }
                    else
                    {
                        foreach (var b in i.ValidForBuildingIds)
                        {
                            if (!BuildingToValidTopics.ContainsKey(b))
                                BuildingToValidTopics[b] = new List<int>();

                            BuildingToValidTopics[b].Add(i.MasterId);
                        }
                    }
                }
            }

            // Persists only the de-duplicated topics, so the stored rows always match
            // TopicMobileDict.
            this.SaveToCache();
            Updating = false;
        }

        /// <summary>
        /// A topic can enter the room, asset and lot indexes at once; within each relation it is
        /// filed either in the global list or under each specific key, never both.
        /// </summary>
        private void AddRelations(TopicMobile topic)
        {
            if (topic.HasRoomRelation)
            {
                if (topic.RelateToAllRoomTypes)
                {
                    GlobalRoomTopics.Add(topic);
                }
                else
                {
                    foreach (var i in topic.RoomTypes)
                    {
                        if (!RoomCategoryToTopicMobileDict.ContainsKey(i))
                            RoomCategoryToTopicMobileDict[i] = new List<TopicMobile>();

                        RoomCategoryToTopicMobileDict[i].Add(topic);
                    }
                }
            }
            if (topic.HasAssetRelation)
            {
                if (topic.RelateToAllClassifications)
                {
                    GlobalAssetTopics.Add(topic);
                }
                else
                {
                    // Specific asset topics are indexed by both classification id and name, so
                    // GetTopicsForAsset can fall back to the name when the id is unknown.
                    foreach (var i in topic.ClassificationMasterIds)
                    {
                        if (!ClassificationIdToTopicMobileDict.ContainsKey(i))
                            ClassificationIdToTopicMobileDict[i] = new List<TopicMobile>();

                        ClassificationIdToTopicMobileDict[i].Add(topic);
                    }

                    foreach (var i in topic.ClassificationNames)
                    {
                        if (!ClassificationNameToTopicMobileDict.ContainsKey(i))
                            ClassificationNameToTopicMobileDict[i] = new List<TopicMobile>();

                        ClassificationNameToTopicMobileDict[i].Add(topic);
                    }
                }
            }

            if (topic.HasLotRelation)
            {
                if (topic.ValidForAllLots)
                {
                    GlobalLotTopics.Add(topic);
                    // Ending here only skips the per-lot loop, because the lot relation is the
                    // last one handled.
                    return;
                }
                foreach (var i in topic.ValidForLotIds)
                {
                    if (!LotMasterIdToTopicMobileDict.ContainsKey(i))
                        LotMasterIdToTopicMobileDict[i] = new List<TopicMobile>();

                    LotMasterIdToTopicMobileDict[i].Add(topic);
                }
            }
        }

        protected override void SaveToCache()
        {
            // All table access locks on Database; Monitor locks are re-entrant, so the nested lock
            // taken when UpdateTopics reaches Clear and SaveToCache on this thread does not block.
            lock (Database)
            {
                Database.DeleteAll<TopicEntry>();
                // The second argument runs the inserts in one transaction.
                Database.InsertAll(TopicMobileDict.Values.Select(x => new TopicEntry { Data = x }), true);
            }
        }

        /// <summary>
        /// Returns whether any rows were stored, even when the Updating flag made it skip
        /// rebuilding the indexes.
        /// </summary>
        protected override bool LoadFromCache()
        {
            lock (Database)
            {
                List<TopicMobile> topics = Database.Table<TopicEntry>().ToList().Select(x => x.Data).ToList();
                if (!Updating)
                    UpdateTopics(topics);
                return topics.Any();
            }
        }

        /// <summary>
        /// Rebuilds the indexes from the stored rows and repeats the lookup; with no stored rows it
        /// returns an empty list.
        /// </summary>
        protected List<TopicMobile> ReloadFromCacheAndTryAgain(CommonQRObject qrObject)
        {
            lock (Database)
            {
                List<TopicMobile> topics = Database.Table<TopicEntry>().ToList().Select(x => x.Data).ToList();
                if (!Updating)
                    UpdateTopics(topics);
                if (topics.Any())
                    return GetTopics(qrObject);

                return new List<TopicMobile>();
            }
        }

        public override void Clear()
        {
            TopicIdsValidForAllBuildings = new List<int>();
            BuildingToValidTopics = new Dictionary<int, List<int>>();
            TopicMobileDict = new Dictionary<int, TopicMobile>();
            GlobalLotTopics = new List<TopicMobile>();
            GlobalRoomTopics = new List<TopicMobile>();
            GlobalAssetTopics = new List<TopicMobile>();
            RoomCategoryToTopicMobileDict = new Dictionary<string, List<TopicMobile>>();
            LotMasterIdToTopicMobileDict = new Dictionary<int, List<TopicMobile>>();
            ClassificationIdToTopicMobileDict = new Dictionary<int, List<TopicMobile>>();
            ClassificationNameToTopicMobileDict = new Dictionary<string, List<TopicMobile>>();
            lock (Database)
            {
                Database.DeleteAll<TopicEntry>();
            }
        }

        /// <summary>
        /// Returns null for an unknown id or before any load has built the dictionary.
        /// </summary>
        public TopicMobile GetTopic(int topicId)
        {
            if (TopicMobileDict != null && TopicMobileDict.ContainsKey(topicId))
            {
                return TopicMobileDict[topicId];
            }
            return null;
        }

        /// <summary>
        /// Keeps the order of the given ids and silently skips ids with no loaded topic.
        /// </summary>
        public List<TopicMobile> GetTopics(List<int> topicMasterIds)
        {
            if (!topicMasterIds.Any() || TopicMobileDict == null)
                return new List<TopicMobile>();

            return topicMasterIds.Where(x => TopicMobileDict.ContainsKey(x)).Select(x => TopicMobileDict[x]).ToList();
        }

        public List<TopicMobile> GetTopics(Building building)
        {
            if (building == null)
                return new List<TopicMobile>();

            return GetTopics(building.AvailableTopicMasterIds);
        }

        /// <summary>
        /// A matching lot gets a new list with its own topics first and the global ones after;
        /// otherwise the cache's own GlobalLotTopics list is returned, not a copy.
        /// </summary>
        public List<TopicMobile> GetTopics(Lot lot)
        {
            if (lot != null && LotMasterIdToTopicMobileDict != null && LotMasterIdToTopicMobileDict.ContainsKey(lot.MasterID))
            {
                return (LotMasterIdToTopicMobileDict[lot.MasterID].ToList()).Concat(GlobalLotTopics).ToList();
            }
            return GlobalLotTopics;
        }

        public List<TopicMobile> GetTopics(RoomMobile room)
        {
            if (room == null)
                return new List<TopicMobile>();

            return this.GetTopicsForRoom(room.BuildingMasterId, room.CategoryText);
        }

        /// <summary>
        /// Returns the cache's own list, not a copy.
        /// </summary>
        public List<TopicMobile> GetTopicsForAllLots()
        {
            return GlobalLotTopics;
        }

        public List<TopicMobile> GetTopics(CommonQRObject qrObject)
        {
            if (qrObject == null)
                return new List<TopicMobile>();

            // Null indexes mean nothing has been loaded into memory yet, so the stored rows are
            // tried first.
            if (this.RoomCategoryToTopicMobileDict == null || this.ClassificationIdToTopicMobileDict == null)
                return ReloadFromCacheAndTryAgain(qrObject);

            switch (qrObject.type)
            {
                case CalbedexFmObjectTypeEnum.Room:
                    return this.GetTopicsForRoom(qrObject.BuildingMasterId, qrObject.RoomCategory);
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return this.GetTopicsForAsset(qrObject.BuildingMasterId, qrObject.ClassificationMasterID, qrObject.ClassificationName);
                // Buildings use their own list of available topic ids rather than the building
                // filter; any other object type yields an empty list.
                case CalbedexFmObjectTypeEnum.Building:
                    var building = BuildingCache.Instance.GetBuilding(qrObject.BuildingMasterId);
                    if (building != null)
                        return building.AvailableTopicMasterIds.Where(x => TopicMobileDict.ContainsKey(x)).Select(x => TopicMobileDict[x]).ToList();

                    break;
            }
            return new List<TopicMobile>();
        }

        /// <summary>
        /// Example: building 12 maps to [4], topic 9 is valid for all buildings, global asset
        /// topics are 9 and 15, and classification 30 maps to topic 4; the merged list 9, 15, 4
        /// filtered to ids {4, 9} gives 9 and 4.
        /// </summary>
        private List<TopicMobile> GetTopicsForAsset(int buildingId, int classificationId, string classificationName)
        {
            List<int> validIds = new List<int>();

            // A building id of zero or below turns off building filtering, so every merged topic
            // is returned.
            var skipValidIdCheck = buildingId <= 0;
            if (!skipValidIdCheck)
            {
                validIds = GetValidTopicsForBuilding(buildingId);
            }
            // Copied so that AddRange below never changes the cached global list.
            var retVal = GlobalAssetTopics == null ? new List<TopicMobile>() : GlobalAssetTopics.ToList();

            // The classification id takes precedence; the name is used only when the id is not
            // positive or has no entry.
            if (classificationId > 0 && ClassificationIdToTopicMobileDict.ContainsKey(classificationId))
            {
                retVal.AddRange(ClassificationIdToTopicMobileDict[classificationId]);
            }
            else if ((!string.IsNullOrWhiteSpace(classificationName)) && ClassificationNameToTopicMobileDict.ContainsKey(classificationName))
            {
                retVal.AddRange(ClassificationNameToTopicMobileDict[classificationName]);
            }

            return retVal.Where(x => skipValidIdCheck || validIds.Contains(x.MasterId)).ToList();
        }

        /// <summary>
        /// Same merge and building filter as GetTopicsForAsset, keyed by room category and using
        /// the room global list.
        /// </summary>
        private List<TopicMobile> GetTopicsForRoom(int buildingId, string category)
        {
            List<int> validIds = new List<int>();

            var skipValidIdCheck = buildingId <= 0;
            if (!skipValidIdCheck)
            {
                validIds = GetValidTopicsForBuilding(buildingId);
            }

            // Copied so the cached global list stays unchanged when category topics are added.
            var retVal = GlobalRoomTopics.ToList();
            if (!string.IsNullOrEmpty(category) && RoomCategoryToTopicMobileDict.ContainsKey(category))
            {
                retVal.AddRange(RoomCategoryToTopicMobileDict[category]);
            }

            return retVal.Where(x => skipValidIdCheck || validIds.Contains(x.MasterId)).ToList();
        }

        /// <summary>
        /// Union drops ids present in both lists; a building with no entry of its own gets the
        /// shared all-buildings list itself.
        /// </summary>
        private List<int> GetValidTopicsForBuilding(int buildingId)
        {
            if (BuildingToValidTopics != null && BuildingToValidTopics.ContainsKey(buildingId))
            {
                return BuildingToValidTopics[buildingId].Union(TopicIdsValidForAllBuildings).ToList();
            }
            
            return TopicIdsValidForAllBuildings;
        }

        public List<TopicMobile> GetTopics(HelpdeskObjectInfo objectInfo)
        {
            if (objectInfo == null)
                return new List<TopicMobile>();

            switch (objectInfo.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Room:
                    return this.GetTopicsForRoom(objectInfo.BuildingMasterId, objectInfo.RoomCategory);
                case CalbedexFmObjectTypeEnum.Building:
                    var building = BuildingCache.Instance.GetBuilding(objectInfo.BuildingMasterId);
                    if (building != null)
                        return building.AvailableTopicMasterIds.Where(x => TopicMobileDict.ContainsKey(x)).Select(x => TopicMobileDict[x]).ToList();

                    break;
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return this.GetTopicsForAsset(objectInfo.BuildingMasterId, objectInfo.ClassificationMasterID, objectInfo.ClassificationName);
                // Other object types fall back to the topic ids carried on the object itself.
                default:
                    return GetTopics(objectInfo.AvailableTopicMasterIds);
            }
            return new List<TopicMobile>();
        }

        /// <summary>
        /// Only topics relating to all room types are considered; validity is taken from each
        /// topic's own building fields rather than from BuildingToValidTopics.
        /// </summary>
        public List<TopicMobile> GetTopicsForAllRooms(int buildingMasterID)
        {

            if (GlobalRoomTopics == null)
                return new List<TopicMobile>();
            return (GlobalRoomTopics.Where(t => t.ValidForAllBuildings || (t.ValidForBuildingIds != null && t.ValidForBuildingIds.Contains(buildingMasterID)))).ToList();
        }
    }

    /// <summary>
    /// Plain fields read by GetTopics; type picks the lookup, and a BuildingMasterId of zero or
    /// below disables building filtering.
    /// </summary>
    public class CommonQRObject
    {
        public CalbedexFmObjectTypeEnum type;
        public string RoomCategory;
        public int ClassificationMasterID;
        public string ClassificationName;
        public int BuildingMasterId;
    }

    /// <summary>
    /// Row type for the SQLite table; the public parameterless constructor lets
    /// Table&lt;TopicEntry&gt;() create instances when reading rows.
    /// </summary>
    internal class TopicEntry : CacheEntry<TopicMobile>
    {
        public TopicEntry() { }
    }
}
