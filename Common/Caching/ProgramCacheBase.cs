/*
 * Base for caches that refresh from a server when their data is older than five minutes, or when
 * asked to, and keep a copy in a shared SQLite database. Subclasses implement LoadRemoteData to
 * start a fetch and must end it with FinishedUpdating or LoadRemoteFailed. Either may run later on
 * another thread, because Update does not wait. Updating, StatusChanged and UpdateFailed track the
 * fetch, and CacheChanged fires on the main thread whenever data becomes available.
 */
using System;
using System.Xml.Linq;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Caching
{
    public abstract class ProgramCacheBase
    {
        static readonly TimeSpan TimeLimit = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Set only on success, so a failed fetch leaves the cache stale and the next Update
        /// retries.
        /// </summary>
        DateTime? lastUpdate;
        bool updating;

        public ExtendedSQLiteConnection Database { get; }

        public event EventHandler CacheChanged;

        public event EventHandler StatusChanged;

        public event EventHandler Failed;

        protected ProgramCacheBase(ExtendedSQLiteConnection database)
        {
            Database = database;
        }

        public bool Updating
        {
            get { return updating; }
            protected set
            {
                // StatusChanged fires only when the value actually changes.
                if (updating == value) return;
                updating = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool UpdateFailed { get; private set; }

        protected abstract void LoadRemoteData();

        protected abstract void SaveToCache();

        protected abstract bool LoadFromCache();

        public virtual void Clear() { }

        // force and updateData are what some callers name ignoreTimelimit
        public void Update(bool loadFromCache = false, bool ignoreTimelimit = false, bool force = false, bool fireChanged = false, bool updateData = false)
        {
            // With loadFromCache, CacheChanged fires only if LoadFromCache reports that it found
            // data.
            if (loadFromCache)
            {
                if (LoadFromCache())
                {
                    DispatchCacheChanged();
                }
            }
            else if (fireChanged && !updateData)
            {
                DispatchCacheChanged();
            }

            // Example: four minutes after the last success the data is fresh, and no fetch starts
            // unless a flag forces one; after six minutes a fetch starts. Update does not check
            // Updating, so a stale call during a running fetch starts another.
            bool stale = !lastUpdate.HasValue || DateTime.Now - lastUpdate.Value > TimeLimit;
            if (stale || ignoreTimelimit || force || updateData)
            {
                UpdateFailed = false;
                Updating = true;
                try
                {
                    LoadRemoteData();
                }
                catch (Exception e)
                {
                    LoadRemoteFailed(e);
                }
            }
        }

        public void Poke(bool loadFromCache = false)
        {
            // Refreshes from the server only when the data is stale.
            Update(loadFromCache);
        }

        public void Reset()
        {
            // Forgetting lastUpdate makes the next Update fetch.
            lastUpdate = null;
            UpdateFailed = false;
            Updating = false;
        }

        protected void FinishedUpdating(bool saveToCache = true)
        {
            lastUpdate = DateTime.Now;
            UpdateFailed = false;
            if (saveToCache)
            {
                try
                {
                    lock (Database)
                    {
                        SaveToCache();
                    }
                }
                catch (Exception e)
                {
                    // A failed save is reported, not thrown, so the update still completes.
                    CalbedexUtil.ReportError(e);
                }
            }
            // Updating is cleared before CacheChanged, so listeners see the finished state.
            Updating = false;
            DispatchCacheChanged();
        }

        protected void LoadRemoteFailed(Exception exception, XElement xml = null)
        {
            UpdateFailed = true;
            Updating = false;
            // Failed is raised on the calling thread, unlike CacheChanged.
            Failed?.Invoke(this, EventArgs.Empty);
        }

        // Listeners change what the pages show; data loaded from the server arrives on another thread
        protected void DispatchCacheChanged()
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => CacheChanged?.Invoke(this, EventArgs.Empty));
            }
            else
            {
                CacheChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected void CreateTableLocked<T>()
        {
            lock (Database)
            {
                Database.CreateTable<T>();
            }
        }
    }
}
