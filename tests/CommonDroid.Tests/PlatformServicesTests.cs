/*
 * Starts the Android app with ServicesActivity inside a host that has its own data folder. Inside
 * the host, it checks that the file system, SQLite and app settings services resolved through
 * Xamarin.Forms all keep their data under that folder.
 */
using System;
using System.IO;
using Android.App;
using Android.Host;
using Android.OS;
using Common.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CommonDroid.Tests
{
    [Activity(MainLauncher = true)]
    public class ServicesActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms.Init must run before the test's DependencyService lookups can find the
            // platform's services.
            Forms.Init(this, savedInstanceState);
        }
    }

    public class PlatformServicesTests
    {
        [Fact]
        public void FilesDatabasesAndSettingsStayInTheAppsDataFolder()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "commondroid-tests-" + Guid.NewGuid().ToString("N"));
            // dataDir is new for this run, so settings start unset and no file exists yet.
            using var host = AndroidHost.Launch(typeof(ServicesActivity).Assembly, dataDir: dataDir);
            host.Invoke(() =>
            {
                var fileSystem = DependencyServiceFactory.FileSystem;
                Assert.StartsWith(dataDir, fileSystem.RootFolderPath);
                Assert.StartsWith(dataDir, fileSystem.CacheFolderPath);

                var path = Path.Combine(fileSystem.RootFolderPath, "photos", "a.bin");
                // Nothing creates the photos subfolder first, so WriteAllBytes is expected to
                // create it.
                fileSystem.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, fileSystem.ReadAllBytes(path));
                Assert.Contains(path, fileSystem.GetDirectoryFiles(fileSystem.RootFolderPath, true));
                // The file sits one folder down, so only the recursive listing finds it.
                Assert.DoesNotContain(path, fileSystem.GetDirectoryFiles(fileSystem.RootFolderPath));

                using (var connection = DependencyService.Get<ISQLite>().GetConnection("cache.db"))
                    connection.Execute("create table entry (id integer)");
                // GetConnection takes a bare file name and puts the database in the root folder.
                Assert.True(File.Exists(Path.Combine(fileSystem.RootFolderPath, "cache.db")));

                var settings = DependencyServiceFactory.AppSettings;
                // While the key is unset, the given default true comes back; after SetBool it
                // reads false.
                Assert.True(settings.GetBool("clear_cache", true));
                settings.SetBool("clear_cache", false);
                Assert.False(settings.GetBool("clear_cache", true));
            });
            Directory.Delete(dataDir, true);
        }
    }
}
