namespace Common.Caching.Synchronization
{
    // Outbox.db3 is kept beside the app's other files, not among the caches, which may be cleared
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
