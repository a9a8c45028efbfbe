/*
 * Caches the work orders related to one asset in SQLite, keyed by the asset's master id. There are
 * four lists: history, upcoming, recurring and service agreements. LoadRemoteData fills the lists
 * from the web service and signals FinishedUpdating. SaveToCache writes them as a single row for
 * the current id, and LoadFromCache reads that row back. Set RelatedAssetMasterId before any load,
 * because every query and write uses it.
 */
using Common.Caching;
using FM.Service;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FM.Asset.Caching {
    public class AssetRelatedObjectsCache : ProgramCacheBase {
        int relatedAssetMasterId;
        public int RelatedAssetMasterId {
            get { return relatedAssetMasterId; }
            // Drops the held history and upcoming lists before calling Reset, so they are not
            // shown against the new asset id.
            set {
                relatedAssetMasterId = value;
                WorkOrdersHistory = null;
                WorkOrdersUpcoming = null;
                Reset();
            }
        }

        public List<WorkOrderListItem> WorkOrdersHistory { get; private set; }
        public List<WorkOrderListItem> WorkOrdersUpcoming { get; private set; }

        public List<WorkOrderListItem> RecurringWorkOrders { get; private set; }
        public List<WorkOrderListItem> ServiceAgreements { get; private set; }

        public AssetRelatedObjectsCache(ExtendedSQLiteConnection database) : base(database) {
            // Creates the entry table on the shared connection so later reads and writes against
            // it have a table to work with.
            this.Database.CreateTable<AssetRelatedObjectsEntry>();
        }

        override protected void LoadRemoteData() {

            // On success all four lists are replaced from the response before FinishedUpdating is
            // called. Failures go to LoadRemoteFailed and leave the lists untouched.
            WS.S.BeginGetRelatedObjectsForAsset(relatedAssetMasterId, LoadRemoteFailed, r => {
                WorkOrdersHistory = r.HistoryWorkOrders;
                WorkOrdersUpcoming = r.UpcomingWorkOrders;
                RecurringWorkOrders = r.RecurringWorkOrders;
                ServiceAgreements = r.ServiceAgreements;
                FinishedUpdating();
            });
        }

        protected override void SaveToCache() {
            lock (Database) {
                // Deleting before inserting leaves this method with one row per asset id, which
                // GetEntry's FirstOrDefault relies on.
                Database.Table<AssetRelatedObjectsEntry>().Delete(x => x.AssetMasterID == RelatedAssetMasterId);
                Database.Insert(new AssetRelatedObjectsEntry() { Data = new AssetRelatedObjectsFolder() { HistoryWorkOrders = WorkOrdersHistory, UpcomingWorkOrders = WorkOrdersUpcoming, RecurringWorkOrders = RecurringWorkOrders, ServiceAgreements = ServiceAgreements }, AssetMasterID = relatedAssetMasterId });
            }
        }

        public override void Clear() {
            lock (Database) {
                // Removes the entries of every asset, not only the current one.
                Database.DeleteAll<AssetRelatedObjectsEntry>();
            }
        }

        protected override bool LoadFromCache() {
            // When no row exists for the current id this returns false and leaves the lists as
            // they were.
            var entry = GetEntry();
            if (entry != null) {
                WorkOrdersHistory = entry.Data.HistoryWorkOrders;
                WorkOrdersUpcoming = entry.Data.UpcomingWorkOrders;
                RecurringWorkOrders = entry.Data.RecurringWorkOrders;
                ServiceAgreements = entry.Data.ServiceAgreements;
                return true;
            }
            return false;
        }

        AssetRelatedObjectsEntry GetEntry() {
            lock (Database) {
                return Database.Table<AssetRelatedObjectsEntry>()
                    .Where(o => o.AssetMasterID == RelatedAssetMasterId)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// One row holds the whole folder payload in Data, tagged with the asset id used for lookup
        /// and deletion.
        /// </summary>
        class AssetRelatedObjectsEntry : CacheEntry<AssetRelatedObjectsFolder> {
            public int AssetMasterID { get; set; }
        }
    }
}
