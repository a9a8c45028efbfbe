/*
 * Check the cache cycle of ProgramCacheBase through RoomCache, a subclass whose server is a list
 * in memory; a null ServerRooms makes the server fail. Each successful fetch is saved as a single
 * row in SQLite. A new cache on the same database reads that row back when its server fails. The
 * test's steps share one database and one cache, so each step builds on the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Caching;
using Xunit;

namespace Common.Tests
{
    public class CacheTests
    {
        class RoomEntry : CacheEntry<List<string>>
        {
        }

        /// <summary>A cache as the app's are: its server answers at once with the rooms it is given, or fails.</summary>
        class RoomCache : ProgramCacheBase
        {
            /// <summary>
            /// Set to null to make the next server call fail.
            /// </summary>
            public List<string> ServerRooms = new List<string>();
            public int ServerCalls;
            public List<string> Rooms = new List<string>();

            public RoomCache(ExtendedSQLiteConnection database) : base(database)
            {
                database.CreateTable<RoomEntry>();
            }

            protected override void LoadRemoteData()
            {
                // The call is counted before the check, so failed calls count too.
                ServerCalls++;
                if (ServerRooms == null)
                {
                    LoadRemoteFailed(new Exception("No connection"));
                    return;
                }
                Rooms = ServerRooms.ToList();
                FinishedUpdating();
            }

            protected override void SaveToCache()
            {
                // Deleting first leaves at most one row, holding the latest list.
                Database.DeleteAll<RoomEntry>();
                Database.Insert(new RoomEntry { Data = Rooms });
            }

            protected override bool LoadFromCache()
            {
                Rooms = Database.Table<RoomEntry>().FirstOrDefault()?.Data ?? new List<string>();
                // An empty saved list counts as no cache.
                return Rooms.Any();
            }

            public override void Clear()
            {
                Database.DeleteAll<RoomEntry>();
            }
        }

        static CacheTests()
        {
            // Runs before any test in this class opens a database.
            TestFileSystem.Register();
        }

        [Fact]
        public void A_cache_loads_from_the_server_when_its_data_is_old_or_when_asked_and_shows_saved_data_first()
        {
            var database = Utilities.Utilities.GetDatabase("Rooms.db3", true);
            var cache = new RoomCache(database) { ServerRooms = { "A.101", "A.102" } };
            int changes = 0;
            cache.CacheChanged += (s, e) => changes++;

            cache.Update(true);
            // The first Update reaches the server once and fills Rooms.
            Assert.Equal(1, cache.ServerCalls);
            Assert.Equal(new[] { "A.101", "A.102" }, cache.Rooms);
            // The listeners are told later, so the count is polled for up to 5 seconds.
            Assert.True(SpinWait.SpinUntil(() => changes == 1, 5000), "the listeners are told on the main thread");

            cache.ServerRooms.Add("A.103");
            // Data fetched just now is current, so a plain Update makes no call; Update(false,
            // true) then fetches again and gets A.103.
            cache.Update();
            Assert.Equal(1, cache.ServerCalls);
            cache.Update(false, true);
            Assert.Equal(3, cache.Rooms.Count);

            cache.ServerRooms = null;
            bool failed = false;
            cache.Failed += (s, e) => failed = true;
            // After Reset, Update goes to the server, which fails: Failed is raised, UpdateFailed
            // is set and Updating is cleared.
            cache.Reset();
            cache.Update();
            Assert.True(failed);
            Assert.True(cache.UpdateFailed);
            Assert.False(cache.Updating);

            var restarted = new RoomCache(database) { ServerRooms = null };
            // The server fails, yet Rooms holds the three rooms saved from the last successful
            // fetch.
            restarted.Update(true);
            Assert.Equal(new[] { "A.101", "A.102", "A.103" }, restarted.Rooms);
        }
    }
}
