/*
 * Caches the whole work-order folder list in SQLite, one row per folder with no key. The remote
 * load is awaited inside an async method. Each save replaces the table, and each cache load reads
 * all of it back. The held list also drives the inbox badge count and header lookups.
 */
using Common.Caching;
using FM.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using WorkOrderFolder = FM.Service.WorkOrderFolder;

namespace FM.Common.Caching {
    public class WorkOrderFolderCache : ProgramCacheBase {
        public List<WorkOrderFolder> Folders { get; private set; } = new List<WorkOrderFolder>();

        public WorkOrderFolderCache(ExtendedSQLiteConnection database) : base(database) {
            database.CreateTable<WorkOrderFolderEntry>();
        }

        public int? GetInboxCount() {
            // Adds up CountNumber over the badge folders and returns null unless the total is
            // above 0. For example, counts 3 and 0 give 3, while no badge folders or all zeros
            // give null.
            return Folders?.Where(x => x.ShowOnBadge)?.Sum(x => x.CountNumber) is int i && i > 0 ? i : (int?)null;
        }

        /// <summary>
        /// Because the method is async void, exceptions from the awaited call are caught here and
        /// passed to LoadRemoteFailed with no XML.
        /// </summary>
        override protected async void LoadRemoteData() {
            try {
                var folders = await WS.S.GetWorkOrderFoldersAsync();
                Folders = folders.Folders;
                FinishedUpdating();
            } catch (Exception exc) {
                LoadRemoteFailed(exc, null);
            }
        }

        protected override void SaveToCache() {
            lock (Database) {
                // The table is cleared and fully rewritten, so folders the server no longer
                // returns disappear.
                Database.DeleteAll<WorkOrderFolderEntry>();
                Database.InsertAll(Folders.Select(x => new WorkOrderFolderEntry { Data = x }));
            }
        }

        public override void Clear() {
            lock (Database) {
                Database.DeleteAll<WorkOrderFolderEntry>();
            }
        }

        protected override bool LoadFromCache() {
            lock (Database) {
                var entries = Database.Table<WorkOrderFolderEntry>().ToList();
                Folders = entries.Select(x => x.Data).ToList();
                // An empty table counts as a miss.
                return Folders.Any();
            }
        }

        public string GetHeaderOfFolder(WorkOrderFolder folder) {
            // IndexOf returns -1 for a folder not in the list, and index 0 has nothing before it.
            // Both cases return null.
            var index = Folders.IndexOf(folder);
            if (index > 0) {
                // Searches the folders before this one for the nearest header. In [H1, A, H2, B],
                // folder B at index 3 gives H2's name.
                var header = Folders.Take(index).LastOrDefault(x => x.IsHeader);
                return header?.Name;
            }

            return null;
        }
    }

    class WorkOrderFolderEntry : CacheEntry<WorkOrderFolder> {
    }
}
