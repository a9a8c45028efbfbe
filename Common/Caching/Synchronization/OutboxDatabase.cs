using Common.Utilities;

namespace Common.Caching.Synchronization
{
    /// <summary>
    /// The database of all outboxes, Outbox.db3 beside the app's other files (not among the caches, which may be cleared).
    /// </summary>
    static class OutboxDatabase
    {
        static ExtendedSQLiteConnection connection;

        internal static ExtendedSQLiteConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    var database = Utilities.Utilities.GetDatabase("Outbox.db3", false);
                    database.CreateTable<OutboxEntry>();
                    connection = database;
                }
                return connection;
            }
        }
    }
}
