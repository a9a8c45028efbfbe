namespace Common.Caching.Synchronization
{
    /// <summary>
    /// The database of all outboxes, Outbox.db3 beside the app's other files (not among the caches, which may be cleared).
    /// </summary>
    static class OutboxDatabase
    {
        static readonly System.Lazy<ExtendedSQLiteConnection> connection = new System.Lazy<ExtendedSQLiteConnection>(() =>
        {
            var database = Utilities.Utilities.GetDatabase("Outbox.db3", false);
            database.CreateTable<OutboxEntry>();
            return database;
        });

        internal static ExtendedSQLiteConnection Connection => connection.Value;
    }
}
