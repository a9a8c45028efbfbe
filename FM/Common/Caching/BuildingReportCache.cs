/*
 * Holds the report and building record for one building, selected by MasterID. Changing MasterID
 * drops the held data and resets the cache. LoadRemoteData fetches both values through a
 * callback-based service call. SaveToCache and LoadFromCache write and read a single
 * BuildingReportEntry row matched on the current MasterID.
 */
using System.Linq;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class BuildingReportCache : ProgramCacheBase
    {
        int masterID = new int ();
        public int MasterID
        {
            get
            {
                return masterID;
            }
            // Report and Building are cleared only when the ID actually changes, but Reset runs on
            // every assignment, even the same value.
            set
            {   if (value != masterID)
                { 
                    masterID = value;
                    this.Report = null;
                    this.Building = null;
                }

                this.Reset();
            }
        }

        public ViewReport Report { get; private set; }
        public Building Building { get; private set; }

        public BuildingReportCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<BuildingReportEntry>();
        }

        protected override void LoadRemoteData()
        {
            Updating = true;

            // The callback fills Report and Building before FinishedUpdating(true); failures go to
            // LoadRemoteFailed.
            WS.S.BeginGetBuildingReport(MasterID, LoadRemoteFailed, (r) =>
            {
                Report = r.Report;
                Building = new Building(r.Building);
                FinishedUpdating(true);
            });
        }

        protected override void SaveToCache()
        {
            SaveReport(MasterID, Report, Building);
        }

        protected override bool LoadFromCache()
        {
            var entry = GetEntry();

            if (entry != null)
            {
                Report = entry.Data.Report;
                Building = entry.Data.Building;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes stored reports for every building, not just the current one, and leaves Report
        /// and Building in memory.
        /// </summary>
        public override void Clear()
        {
            lock (Database)
            {
                Database.DeleteAll<BuildingReportEntry>();
            }
        }


        /// <summary>
        /// Updates the matching row in place when one exists, otherwise inserts a new one. GetEntry
        /// locks Database again, which works because C# monitor locks are re-entrant.
        /// </summary>
        public void SaveReport(int masterID, ViewReport report, Building building)
        {
            lock (Database)
            {
                var entry = GetEntry();

                if (entry != null)
                {
                    entry.Data.Report = report;
                    entry.Data.Building = building;
                    entry.ResetSerialized();
                    Database.Update(entry);
                }
                else
                {
                    entry = new BuildingReportEntry
                    {
                        MasterID = masterID,
                        Data = new BuildingReportData
                        {
                            Report = report,
                            Building= building
                        }
                    };
                    Database.Insert(entry);
                }
            }
        }
        /// <summary>
        /// Returns the first row whose MasterID equals the current MasterID property, or null.
        /// </summary>
        private BuildingReportEntry GetEntry()
        {
            lock (Database)
            {
                return Database.Table<BuildingReportEntry>().FirstOrDefault(x => x.MasterID == MasterID);                
            }
        }
    }
}
