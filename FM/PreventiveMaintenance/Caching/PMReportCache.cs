/*
 * Cache for one report at a time, chosen by MasterID and ObjectType, with SQLite rows keyed by
 * both. Setting MasterID clears the held data when the ID changes and resets the cache. Loading
 * fills Report, WorkOrderMobile and TicketMobile from the table or from the web service.
 */
using System;
using System.Linq;
using Common.Caching;
using FM.Service;

namespace FM.PreventiveMaintenance.Caching
{
	public class PMReportCache : ProgramCacheBase
	{
		private int masterID;
		public int MasterID
		{
			get { return masterID; }
			set
			{
				// Reset runs even when the ID is unchanged, but the held data is cleared only when
				// it changes.
				if (value != masterID)
				{
					masterID = value;
					Report = null;
					WorkOrderMobile = null;
					TicketMobile = null;
				}
				Reset();
			}
		}

		public CalbedexFmObjectTypeEnum ObjectType { get; set; }

		public ViewReport Report { get; private set; }
		public WorkOrderMobile WorkOrderMobile { get; private set; }
		public TicketMobile TicketMobile { get; private set; }

		public PMReportCache(ExtendedSQLiteConnection database)
			: base(database)
		{
			database.CreateTable<PMReportEntry>();
		}

		protected override async void LoadRemoteData()
		{
			try
			{
				var id = MasterID;
				var res = await WS.S.GetPMReportAsync(id, ObjectType);
				// Drops a stale response: if ID 5 was requested and MasterID became 7 in the
				// meantime, the result is ignored.
				if (id != MasterID)
				{
					return;
				}
				Report = res.Report;
				WorkOrderMobile = res.WorkOrderMobile;
				TicketMobile = res.TicketMobile;
				FinishedUpdating(true);
			}
			catch (Exception e)
			{
				LoadRemoteFailed(e, null);
			}
		}

		protected override void SaveToCache()
		{
			SaveReport(ObjectType, MasterID, Report, WorkOrderMobile, TicketMobile);
		}

		protected override bool LoadFromCache()
		{
			var entry = GetEntry(ObjectType, MasterID);
			if (entry != null)
			{
				Report = entry.Data.Report;
				WorkOrderMobile = entry.Data.WorkOrderMobile;
				TicketMobile = entry.Data.TicketMobile;
				return true;
			}

			return false;
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<PMReportEntry>();
			}
		}

		/// <summary>
		/// Deletes and then inserts inside one lock, which leaves one row per pair of type and ID.
		/// </summary>
		public void SaveReport(CalbedexFmObjectTypeEnum objectType, int masterID, ViewReport report, WorkOrderMobile workOrder, TicketMobile ticket)
		{
			lock (Database)
			{
				Database.Table<PMReportEntry>().Delete(x => x.ObjectType == (int)objectType && x.MasterID == masterID);
				Database.Insert(new PMReportEntry
				{
					ObjectType = (int)objectType,
					MasterID = masterID,
					Data = new PMReportData
					{
						Report = report,
						WorkOrderMobile = workOrder,
						TicketMobile = ticket
					}
				});
			}
		}

		private PMReportEntry GetEntry(CalbedexFmObjectTypeEnum objectType, int masterID)
		{
			lock (Database)
			{
				return Database.Table<PMReportEntry>().FirstOrDefault(x => x.ObjectType == (int)objectType && x.MasterID == masterID);
			}
		}

		private class PMReportData
		{
			public ViewReport Report { get; set; }
			public WorkOrderMobile WorkOrderMobile { get; set; }
			public TicketMobile TicketMobile { get; set; }
		}

		/// <summary>
		/// ObjectType is stored as its int value, which matches the casts in the queries.
		/// </summary>
		private class PMReportEntry : CacheEntry<PMReportData>
		{
			public int ObjectType { get; set; }
			public int MasterID { get; set; }
		}
	}
}
