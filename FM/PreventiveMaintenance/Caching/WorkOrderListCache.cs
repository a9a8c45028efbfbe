/*
 * Keeps one folder's compact work-order list, fetched from the service, in a SQLite table keyed by
 * object type and folder ID. Setting Folder drops the list in memory and resets the base cache.
 * The load, save and read overrides below all key on the current Folder, so it must be set before
 * they run. Every table access happens under a lock on the database connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using FM.Service;
using Common.Caching;

namespace FM.PreventiveMaintenance.Caching
{
	public class WorkOrderListCache : ProgramCacheBase
	{
		#region Cache objects

		private class WorkOrderListEntry : CacheEntry<WorkOrderListWrapper>
		{
			public int ObjectType { get; set; }
			public int FolderID { get; set; }
		}

		private class WorkOrderListWrapper
		{
			public List<WorkOrderCompactItem> Items { get; set; }
		}

		#endregion

		private WorkOrderFolder folder;
		public WorkOrderFolder Folder
		{
			get
			{
				return folder;
			}
			set
			{
				folder = value;
				// Clears the old folder's list so it is not kept under the new folder's key.
				WorkOrders = null;
				Reset();
			}
		}
		public List<WorkOrderCompactItem> WorkOrders { get; private set; }

		public WorkOrderListCache(ExtendedSQLiteConnection database) : base(database)
		{
			database.CreateTable<WorkOrderListEntry>();
		}

		protected override async void LoadRemoteData()
		{
			try
			{
				WorkOrders = await WS.S.GetWorkOrderFolderAsync(Folder.FolderID);
				FinishedUpdating();
			}
			catch (Exception e)
			{
				LoadRemoteFailed(e);
			}
		}

		protected override void SaveToCache()
		{
			lock (Database)
			{
				// Deleting the row for this key before inserting keeps at most one row per object
				// type and folder.
				Database.Table<WorkOrderListEntry>().Delete(x => x.ObjectType == (int)Folder.ObjectType && x.FolderID == Folder.FolderID);
				Database.Insert(new WorkOrderListEntry()
				{
					Data = new WorkOrderListWrapper()
					{
						Items = WorkOrders,
					},
					ObjectType = (int)Folder.ObjectType,
					FolderID = Folder.FolderID
				});
			}
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<WorkOrderListEntry>();
			}
		}

		protected override bool LoadFromCache()
		{
			WorkOrderListEntry entry = GetEntry();
			if (entry != null)
			{
				WorkOrders = entry.Data.Items;
				return true;
			}
			return false;
		}

		private WorkOrderListEntry GetEntry()
		{
			lock (Database)
			{
				return Database.Table<WorkOrderListEntry>().Where(o => o.ObjectType == (int)Folder.ObjectType && o.FolderID == Folder.FolderID).FirstOrDefault();
            }
		}

		public List<WorkOrderCompactItem> GetEntriesForFolder(int folderID, CalbedexFmObjectTypeEnum objectType, int buildingMasterID = 0)
		{
			lock (Database)
			{
				var entry = Database.Table<WorkOrderListEntry>().Where(o => o.ObjectType == (int)objectType && o.FolderID == folderID).FirstOrDefault();
				// A folder with no cached row yields an empty list rather than null.
				var list = entry?.Data.Items ?? new List<WorkOrderCompactItem>();
				// Example: with buildingMasterID 7, items related to buildings [3, 7] are kept and
				// items whose list is null are dropped. A value of 0 or less returns the whole
				// list unfiltered.
				if (buildingMasterID > 0)
				{
					return list.Where(t => t.RelatedBuildingMasterIDs != null && t.RelatedBuildingMasterIDs.Contains(buildingMasterID)).ToList();
				}
				return list;
			}
		}
	}
}
