using Common.Caching;

namespace Common.DependencyServices
{
    public interface ISQLite
    {
        /// <summary>A connection to the database of that name among the app's own files.</summary>
        ExtendedSQLiteConnection GetConnection(string databaseName);
    }
}
