using System;
using System.Xml.Linq;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Caching
{
    /// <summary>
    /// A cache of server data kept in a local database: shows what it holds at once, loads from the server when its data
    /// is older than the time limit (or when asked to), saves what it loaded and tells its listeners.
    /// </summary>
    public abstract class ProgramCacheBase
    {
        static readonly TimeSpan TimeLimit = TimeSpan.FromMinutes(5);

        DateTime? lastUpdate;
        bool updating;

        public ExtendedSQLiteConnection Database { get; }

        /// <summary>The data changed: loaded from the database or the server.</summary>
        public event EventHandler CacheChanged;

        /// <summary>Loading started, ended or failed.</summary>
        public event EventHandler StatusChanged;

        /// <summary>Loading from the server failed.</summary>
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

        /// <summary>
        /// Loads the saved data first when <paramref name="loadFromCache"/> is set, then loads from the server when the data
        /// is older than the time limit or when <paramref name="ignoreTimelimit"/> (also named <paramref name="force"/> and
        /// <paramref name="updateData"/> by some callers) is set. <paramref name="fireChanged"/> tells the listeners at once, unless
        /// <paramref name="updateData"/> asks for the new data: then they hear of it once it is there.
        /// </summary>
        public void Update(bool loadFromCache = false, bool ignoreTimelimit = false, bool force = false, bool fireChanged = false, bool updateData = false)
        {
            if (loadFromCache)
            {
                bool loaded;
                lock (Database)
                {
                    loaded = LoadFromCache();
                }
                if (loaded)
                {
                    DispatchCacheChanged();
                }
            }
            else if (fireChanged && !updateData)
            {
                DispatchCacheChanged();
            }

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

        /// <summary>
        /// Wakes the cache when it is shown again: loads from the server only when its data is older than the time limit.
        /// </summary>
        public void Poke(bool loadFromCache = false)
        {
            Update(loadFromCache);
        }

        /// <summary>
        /// Forgets when the data was loaded, after the key of what is cached changed: the next update loads from the server.
        /// </summary>
        public void Reset()
        {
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
                    CalbedexUtil.ReportError(e);
                }
            }
            Updating = false;
            DispatchCacheChanged();
        }

        protected void LoadRemoteFailed(Exception exception, XElement xml = null)
        {
            UpdateFailed = true;
            Updating = false;
            Failed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Tells the listeners on the main thread, as they change what the pages show; data loaded from the server arrives on another.</summary>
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
