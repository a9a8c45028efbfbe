/*
 * Caches one remote asset list per filter in SQLite, keyed by building, floor and room MasterID
 * plus classification code. Setting Filter drops the current list and resets the base cache; a
 * load then reads the row matching all four keys or fetches the list remotely, and SaveToCache
 * replaces that one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using FM.Service;
using static FM.Service.WS;
using SQLite;
using Xamarin.Forms;

namespace FM.Assets.Caching
{
	public class AssetListCache : ProgramCacheBase
	{
		private AssetFilter _Filter;
		public AssetFilter Filter
		{
			get { return _Filter; }
			// Even assigning the same filter clears Assets and resets.
			set
			{
				_Filter = value;
				Assets = null;
				Reset();
			}
		}

		public List<AssetListItem> Assets { get; private set; }

		public AssetListCache(ExtendedSQLiteConnection database) : base(database)
		{
			database.CreateTable<AssetListEntry>();
		}

		protected override void LoadRemoteData()
		{
			S.BeginGetAssetFolderList(Filter, LoadRemoteFailed, r =>
			{
				Assets = r;
				FinishedUpdating();
			});
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<AssetListEntry>();
			}
		}

		protected override void SaveToCache()
		{
			lock (Database)
			{
				// Deleting before inserting keeps one row per key combination, so GetEntry's
				// FirstOrDefault finds the latest list.
				Database.Table<AssetListEntry>().Delete(o => o.BuildingMasterId == Filter.BuildingMasterId && o.FloorMasterId == Filter.FloorMasterId
						   && o.RoomMasterId == Filter.RoomMasterId && o.ClassificationCode == Filter.ClassificationCode);
				Database.Insert(new AssetListEntry
				{
					Data = new AssetListWrapper
					{
						Items = Assets
					},
					BuildingMasterId = Filter.BuildingMasterId,
					FloorMasterId = Filter.FloorMasterId,
					RoomMasterId = Filter.RoomMasterId,
					ClassificationCode = Filter.ClassificationCode
				});
			}
		}

		protected override bool LoadFromCache()
		{
			AssetListEntry result = GetEntry();
			if (result != null)
			{
				Assets = result.Data.Items;
				return true;
			}

			return false;
		}

		private AssetListEntry GetEntry()
		{
			lock (Database)
			{				 
				return Database.Table<AssetListEntry>().Where
					   (o => o.BuildingMasterId == Filter.BuildingMasterId && o.FloorMasterId == Filter.FloorMasterId
						   && o.RoomMasterId == Filter.RoomMasterId && o.ClassificationCode == Filter.ClassificationCode
						).FirstOrDefault();
			}
		}

		/// <summary>
		/// Sums item counts over every cached list for the building, whatever its floor, room or
		/// classification: lists of 3 and 5 items give 8, and an asset in two cached lists counts
		/// twice.
		/// </summary>
		public int GetAmountOfEntriesForBuilding(int buildingMasterID)
		{
			lock (Database)
			{
				var entries = Database.Table<AssetListEntry>().Where(o => o.BuildingMasterId == buildingMasterID).ToList();
				return entries.Sum(e => e.Data.Items.Count);
			}
		}

		public class AssetListEntry : CacheEntry<AssetListWrapper>
		{
			public int BuildingMasterId { get; set; }
			public int FloorMasterId { get; set; }
			public int RoomMasterId { get; set; }
			public string ClassificationCode { get; set; }
		}

		public class AssetListWrapper
		{
			public List<AssetListItem> Items { get; set; }
		}
	}
}
