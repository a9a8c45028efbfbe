/*
 * Caches one report and its asset per MasterID in SQLite, loaded from that table or, remotely, by
 * asking the service to prepare the report and then fetching it. Each row also carries the asset's
 * meter MasterID so rows can be found by meter.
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
	public class AssetReportCache : ProgramCacheBase
	{
		private int masterID;
		public int MasterID
		{
			get { return masterID; }
			// A new ID clears Report and Asset so old data isn't shown for it; Reset runs even
			// when the ID is unchanged.
			set
			{
				if (value != masterID)
				{
					masterID = value;
					Report = null;
					Asset = null;
				}
				Reset();
			}
		}

		public ViewReport Report { get; private set; }
		public AssetMobile Asset { get; private set; }

		public AssetReportCache(ExtendedSQLiteConnection database)
			: base(database)
		{
			database.CreateTable<AssetReportEntry>();
		}

		/// <summary>
		/// Exceptions are caught here because from an async void method they cannot reach the
		/// caller; a false result from preparation is reported as a failure too.
		/// </summary>
		protected override async void LoadRemoteData()
		{
			try
			{
				Updating = true;
				if(await S.PrepareReportAsync(MasterID, CalbedexFmObjectTypeEnum.BP_BuildingPart))
				{
					var res = await S.GetAssetReportAsync(MasterID);
					
					Report = res.Report;
					Asset = res.Asset;

					FinishedUpdating(true);
				}
				else
				{
					LoadRemoteFailed(new Exception("Report could not be prepared."), null);
				}
			}
			catch (Exception e)
			{
				LoadRemoteFailed(e, null);
			}
		}

		protected override void SaveToCache()
		{
			SaveReport(MasterID, Report, Asset);
		}

		protected override bool LoadFromCache()
		{
			var entry = GetEntry();
			if (entry != null)
			{
				Report = entry.Data.Report;
				Asset = entry.Data.Asset;
				return true;
			}

			return false;
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<AssetReportEntry>();
			}
		}

		/// <summary>
		/// The existing row is found through the cache's MasterID property, while the masterID
		/// argument is what gets written; MeterMasterID is 0 when the asset has no meter.
		/// </summary>
		public void SaveReport(int masterID, ViewReport report, AssetMobile asset)
		{
			lock (Database)
			{
				var entry = GetEntry();
				if (entry != null)
				{
					entry.Data.Report = report;
					entry.Data.Asset = asset;
					entry.MasterID = masterID;
					entry.MeterMasterID = asset.Meter?.MasterID ?? 0;
					entry.ResetSerialized();
					Database.Update(entry);
				}
				else
				{
					entry = new AssetReportEntry
					{
						MasterID = masterID,
						MeterMasterID = asset.Meter?.MasterID ?? 0,
						Data = new AssetReportData
						{
							Report = report,
							Asset = asset
						}
					};
					Database.Insert(entry);
				}
			}
		}

		/// <summary>
		/// An ID of 0 in the list also matches every entry saved without a meter.
		/// </summary>
		public List<AssetReportEntry> GetAssetReportEntriesFromMeterMasterIDs(List<int> meterMasterIds)
		{
			lock (Database)
			{
				return Database.Table<AssetReportEntry>().Where(x=> meterMasterIds.Contains(x.MeterMasterID)).ToList();
			}
		}

		private AssetReportEntry GetEntry()
		{
			lock (Database)
			{
				return Database
					.Table<AssetReportEntry>()
					.FirstOrDefault(x => x.MasterID == MasterID);
			}
		}
	}

	public class AssetReportData
	{
		public ViewReport Report { get; set; }
		public AssetMobile Asset { get; set; }
	}

	public class AssetReportEntry : CacheEntry<AssetReportData>
	{
		public int ObjectType { get; set; }
		public int MasterID { get; set; }
		public int MeterMasterID { get; set; }
	}
}
