/*
 * Opens a named SQLite database connection for the platform.
 */
using Common.Caching;

namespace Common.DependencyServices
{
    public interface ISQLite
    {
        ExtendedSQLiteConnection GetConnection(string databaseName);
    }
}
