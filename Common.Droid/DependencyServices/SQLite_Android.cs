/*
 * Opens the named SQLite file in the app's private files folder, the same folder
 * FileSystem_Android uses as its root, with a new connection object on each call.
 */
using System.IO;
using Common.Caching;
using Common.DependencyServices;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(Common.Droid.DependencyServices.SQLite_Android))]
namespace Common.Droid.DependencyServices
{
    public class SQLite_Android : ISQLite
    {
        public ExtendedSQLiteConnection GetConnection(string databaseName)
        {
            return new ExtendedSQLiteConnection(Path.Combine(Application.Context.FilesDir.Path, databaseName));
        }
    }
}
