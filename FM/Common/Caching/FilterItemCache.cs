/*
 * Caches filter items for work orders, help desk entries and building parts, keeping each in its
 * own list and saving them per object type in one SQLite table. Callers set IdAndType, which
 * clears all three lists and calls Reset. Its object type then selects which list FilterItems
 * exposes and which service call LoadRemoteData makes with the given master IDs. Service results
 * are copied field by field into FilterItem objects. SaveToCache replaces the stored row for the
 * current object type, and LoadFromCache reads back all three lists saved under the current filter
 * type.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Caching;
using FM.Common.Models;
using FM.Service;

namespace FM.Common.Caching
{
    /// <summary>
    /// Describes one request: the master IDs to fetch filter items for, the object type they belong
    /// to, and the filter type used to tag saved rows.
    /// </summary>
    public class IdAndType
    {
        public List<int> MasterIDs { get; set; }
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public FilterType FilterType { get; set; }
    }

    /// <summary>
    /// Wraps the list so the whole set of items sits in the Data of a single cache row.
    /// </summary>
    public class FilterItemListWrapper
    {
        public List<FilterItem> Items { get; set; }
    }

    /// <summary>
    /// ObjectType and FilterType are stored next to the data so rows can be selected and deleted by
    /// them.
    /// </summary>
    public class FilterItemEntry : CacheEntry<FilterItemListWrapper>
    {
        public CalbedexFmObjectTypeEnum ObjectType { get; set; }
        public FilterType FilterType { get; set; }
    }

    public class FilterItemCache : ProgramCacheBase
    {
        private IdAndType idAndType;
        public IdAndType IdAndType
        {
            get { return idAndType; }
            set
            {
                // Every assignment, even of the same object, discards all three lists before
                // Reset, so FilterItems stays null until a load fills the matching list.
                idAndType = value;
                WorkOrderFilterItems = null;
                HelpDeskEntryFilterItems = null;
                BuildingPartFilterItems = null;
                Reset();
            }
        }

        public List<FilterItem> FilterItems
        {
            get
            {
                // A null IdAndType or any object type other than these three yields null.
                if (IdAndType?.ObjectType == CalbedexFmObjectTypeEnum.OAM_WorkOrder)
                {
                    return WorkOrderFilterItems;
                }
                if (IdAndType?.ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry)
                {
                    return HelpDeskEntryFilterItems;
                }
                if (IdAndType?.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
                {
                    return BuildingPartFilterItems;
                }
                return null;
            }
        }

        List<FilterItem> WorkOrderFilterItems { get; set; }
        List<FilterItem> HelpDeskEntryFilterItems { get; set; }
        List<FilterItem> BuildingPartFilterItems { get; set; }


        public FilterItemCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<FilterItemEntry>();
        }

        protected override void LoadRemoteData()
        {
            // With no IdAndType or an empty MasterIDs list, no request is sent and
            // FinishedUpdating is not called.
            if (IdAndType == null || !IdAndType.MasterIDs.Any())
                return;
            // Object types other than the three handled cases send no request.
            switch (IdAndType.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.OAM_WorkOrder:
                    WS.S.BeginGetWorkOrderFilterItems(IdAndType.MasterIDs, LoadRemoteFailed, r =>
                    {
                        WorkOrderFilterItems = ConvertFilterItems(r);
                        FinishedUpdating();
                    });
                    break;
                case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry:
                    WS.S.BeginGetHelpDeskEntryFilterItems(IdAndType.MasterIDs, LoadRemoteFailed, r =>
                    {
                        HelpDeskEntryFilterItems = ConvertFilterItems(r);
                        FinishedUpdating();
                    });
                    break;
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    WS.S.BeginGetBuildingPartFilterItems(IdAndType.MasterIDs, LoadRemoteFailed, r =>
                    {
                        BuildingPartFilterItems = ConvertFilterItems(r);
                        FinishedUpdating();
                    });
                    break;
            }
        }

       List<FilterItem> ConvertFilterItems(IEnumerable<FilterItemRPC> filterItemRPCs)
        {
			var result = new List<FilterItem>();
			foreach (var fi in filterItemRPCs)
			{
				var item = new FilterItem();
				item.MasterID = fi.MasterID;
				item.ObjectType = fi.ObjectType;
				item.Title = fi.Title;
				item.Status = fi.Status;
				item.ResponsibleUser = fi.ResponsibleUser;
				item.ResponsibleCompany = fi.ResponsibleCompany;
				item.Placement = fi.Placement;
				item.PlacementPrecision = fi.PlacementPrecision;
				item.HelpDeskDescription = fi.HelpDeskDescription;
				item.HelpDeskReporter = fi.HelpDeskReporter;
				item.SortDate = fi.SortDate;
				item.StatusInt = fi.StatusInt;
				item.PriorityMasterID = fi.PriorityMasterID;
				item.RelatedBuildingMasterIDs = fi.RelatedBuildingMasterIDs;
                item.DisciplineMasterIDs = fi.DisciplineMasterIDs;
                item.SectionMasterID = fi.SectionMasterID;
				result.Add(item);
			}
			return result;
        }

        protected override void SaveToCache()
        {
			lock (Database)
			{
                // Deletes by ObjectType only, so a row saved for the same object type under
                // another FilterType is removed too, leaving at most one row per object type.
                Database.Table<FilterItemEntry>().Delete(x => x.ObjectType == IdAndType.ObjectType);

				// Only the list for the current object type is written; for OAM_WorkOrder a single
				// row holding WorkOrderFilterItems is inserted.
				if (IdAndType.ObjectType == CalbedexFmObjectTypeEnum.OAM_WorkOrder)
				{
					Database.Insert(new FilterItemEntry() { Data = new FilterItemListWrapper() { Items = WorkOrderFilterItems }, ObjectType = IdAndType.ObjectType, FilterType = IdAndType.FilterType });
				}
				if (IdAndType.ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry)
				{
					Database.Insert(new FilterItemEntry() { Data = new FilterItemListWrapper() { Items = HelpDeskEntryFilterItems }, ObjectType = IdAndType.ObjectType, FilterType = IdAndType.FilterType });
				}
				if (IdAndType.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
				{
					Database.Insert(new FilterItemEntry() { Data = new FilterItemListWrapper() { Items = BuildingPartFilterItems }, ObjectType = IdAndType.ObjectType, FilterType = IdAndType.FilterType });
				}
			}
        }

        protected override bool LoadFromCache()
        {
			if (IdAndType == null)
				return false;
			lock (Database)
			{
                // Each list is read back only from a row saved under the current FilterType; when
                // there is no such row, FirstOrDefault leaves that list null.
                WorkOrderFilterItems =
                    (from x in Database.Table<FilterItemEntry>().ToList() where x.ObjectType == CalbedexFmObjectTypeEnum.OAM_WorkOrder && x.FilterType == IdAndType.FilterType select x.Data.Items).FirstOrDefault();
                
                HelpDeskEntryFilterItems =
                    (from x in Database.Table<FilterItemEntry>().ToList() where x.ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry && x.FilterType == IdAndType.FilterType select x.Data.Items).FirstOrDefault();

                BuildingPartFilterItems =
                    (from x in Database.Table<FilterItemEntry>().ToList() where x.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart && x.FilterType == IdAndType.FilterType select x.Data.Items).FirstOrDefault();
            }
			// The load succeeds only if the list for the current object type has at least one
			// item; a null list counts as failure.
			return FilterItems?.Any() ?? false;
        }

        public override void Clear()
        {
            // Assigning through the property calls Reset and nulls the lists, which the next lines
            // then replace with empty lists.
            IdAndType = new IdAndType();
            WorkOrderFilterItems = new List<FilterItem>();
            HelpDeskEntryFilterItems = new List<FilterItem>();
            BuildingPartFilterItems = new List<FilterItem>();
            lock (Database)
            {
                Database.DeleteAll<FilterItemEntry>();
            }
        }
    }
}
