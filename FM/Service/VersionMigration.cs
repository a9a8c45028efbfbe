/*
 * Clears locally cached data when the app version changes, and records the running version in
 * AppData so the next launch can compare against it. Run compares the stored version with the
 * current one. If the stored version is below a threshold, which differs for the help-desk build,
 * or deletion is forced, Run calls DeleteOldCache. DeleteOldCache gathers directory and file paths
 * from GetTilesPaths and GetRealmPaths, then deletes them one by one, reporting failures without
 * stopping. DeleteCaches removes database files by name suffix, and
 * ClearOfflineCacheIfRequestedByUseriOS uses it on iOS when a settings flag asks.
 */
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace FM.Service
{
    public class VersionMigration
    {
        #region Constants
        /// <summary>
        /// Suffix matched against file names without extension when the user asks to clear the
        /// offline cache.
        /// </summary>
        private const string USER_CACHE_POSTFIX = "User";
        /// <summary>
        /// Settings flag that ClearOfflineCacheIfRequestedByUseriOS reads and then resets to false.
        /// </summary>
        private const string CLEAR_CACHE_KEY = "clear_cache_settings_bundle";
        #endregion

        #region Static Methods
        // This is the entry point for the whole class.
        public static void Run(bool forceDeleteCaches = false)
        {
            string currentVersion = VersionCheckBase.VersionNumber;
            string previousVersion = AppData.VersionNumber;

            // Any difference between stored and current version, or a forced run, enters here. The
            // current version is saved afterwards either way, so the same version does not trigger
            // deletion again unless forced.
            if (previousVersion != currentVersion | forceDeleteCaches)
            {
                try
                {
                    // Threshold compared with the previous version: caches are removed only when
                    // IsVersionV1LessThanV2 reports the previous version as lower than this value.
                    string migrationVersion = WS.IsHelpDesk ? "1.8.0" : "3.2.0";
                    if (VersionCheckBase.IsVersionV1LessThanV2(previousVersion, migrationVersion) | forceDeleteCaches)
                    {
                        DeleteOldCache();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported but do not stop the new version number from being saved
                    // below.
                    CalbedexUtil.ReportError(ex);
                }
            }

            // Saved even when deletion failed, so a failed migration is not attempted again on the
            // next launch.
            AppData.VersionNumber = currentVersion;
            AppData.SaveSettings();
        }

        /// <summary>
        /// Deletes each file in the app's root folder whose name without extension ends with any
        /// given suffix. For example, suffix "User" matches "abcUser.realm" through "abcUser". With
        /// no suffixes, nothing matches and nothing is deleted.
        /// </summary>
        public static void DeleteCaches(params string[] databases)
        {
            IFileSystem fs = DependencyService.Get<IFileSystem>();
            string rootPath = fs.RootFolderPath;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the files are looked up in the Library folder beside the root folder,
                // reached by stepping up one level.
                rootPath = Path.Combine(rootPath, "..", "Library");
            }

            string[] files = fs.GetDirectoryFiles(rootPath, false);

            foreach (string file in files)
            {
                string filename = Path.GetFileNameWithoutExtension(file);

                if (databases.Any(db => filename.EndsWith(db)))
                {
                    fs.DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// On iOS only, clears the user cache when the clear-cache setting is true, then resets the
        /// setting so each request is handled once.
        /// </summary>
        public static void ClearOfflineCacheIfRequestedByUseriOS()
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            bool cacheWasCleared = DependencyServiceFactory.AppSettings.GetBool(CLEAR_CACHE_KEY, false);

            if (!cacheWasCleared)
            {
                return;
            }

            try
            {
                // Log out so no background syncs write to the DB as it's deleted.
                UserData.LogOut();
                DeleteCaches(USER_CACHE_POSTFIX);
            }
            catch (Exception)
            {
            }

            // Reached even when logout or deletion threw, because the catch above swallows the
            // exception, so the flag is cleared either way.
            DependencyServiceFactory.AppSettings.SetBool(CLEAR_CACHE_KEY, false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns early when the cache folder is missing. Otherwise it deletes the collected files
        /// first and then the directories. Each deletion sits in its own try, so one failure is
        /// reported and the rest still run.
        /// </summary>
        private static void DeleteOldCache()
        {
            try
            {
                List<string> paths = new List<string>();
                List<string> filePaths = new List<string>();
                IFileSystem fileSystem = DependencyServiceFactory.FileSystem;

                if (!fileSystem.DirectoryExists(fileSystem.CacheFolderPath))
                {
                    return;
                }

                // Route of where we would have cached data for v1.
                string b3dPath = Path.Combine(fileSystem.CacheFolderPath, "b3d");

                // DataCache to be deleted. It will no longer be used.
                string dataCachePath = Path.Combine(fileSystem.CacheFolderPath, "DataCache");


                string tileCachePath = Path.Combine(fileSystem.CacheFolderPath, "TileCache");

                // Paths to cached Tiles. v1 Cached Tiles had the guid of each bim file as the folder name.
                List<string> tilePaths = GetTilesPaths();

                // Paths for the realm files we should delete.
                var realmPaths = GetRealmPaths();
                // Item1 holds file paths and Item2 directory paths, in the order GetRealmPaths
                // builds its tuple.
                List<string> realmFilePaths = realmPaths.Item1;
                List<string> realmDirPaths = realmPaths.Item2;

                paths.Add(b3dPath);
                paths.Add(dataCachePath);
                paths.Add(tileCachePath);
                paths.AddRange(tilePaths);
                paths.AddRange(realmDirPaths);

                filePaths.AddRange(realmFilePaths);

                foreach (string filePath in filePaths)
                {
                    try
                    {
                        // The existence check also skips paths collected twice or already removed.
                        if (fileSystem.FileExists(filePath))
                        {
                            fileSystem.DeleteFile(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "FilePath: " + filePath);
                    }
                }

                foreach (string path in paths)
                {
                    try
                    {
                        if (fileSystem.DirectoryExists(path))
                        {
                            fileSystem.DeleteDirectory(path, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        CalbedexUtil.ReportError(ex, "DirectoryPath: " + path);
                    }
                }
            }
            catch (Exception ex)
            {
                CalbedexUtil.ReportError(ex, "Migration: DeleteOldCache failed");
            }
        }

        /// <summary>
        /// This function find and returns a list of tile folder paths.
        /// </summary>
        /// <returns></returns>
        private static List<string> GetTilesPaths()
        {
            IFileSystem fileSystem = DependencyServiceFactory.FileSystem;
            List<string> tilePaths = new List<string>();

            try
            {
                // Keeps immediate subfolders of the cache folder that contain a "Tiles" folder. A
                // subfolder whose check throws is skipped. A failure while listing the cache
                // folder leaves the list empty.
                tilePaths = Directory.GetDirectories(fileSystem.CacheFolderPath).Where(subDirPath =>
                {
                    try
                    {
                        return Directory.Exists(Path.Combine(subDirPath, "Tiles"));
                    }
                    catch
                    {
                        // do nothing 
                    }

                    return false;
                }).ToList();
            }
            catch (Exception)
            {

                // do nothing
            }

            return tilePaths;
        }

        /// <summary>
        /// Returns a tuple of paths for files and folders created by Realm.
        /// The first tuple is a list of file paths; the second is a list of directories.
        /// </summary>
        /// <returns></returns>
        private static (List<string>, List<string>) GetRealmPaths()
        {
            IFileSystem fileSystem = DependencyServiceFactory.FileSystem;
            List<string> dirPaths = new List<string>();
            List<string> filePaths = new List<string>();

            try
            {
                // Realm files 
                var realmDbFiles = fileSystem
                    .GetDirectoryFiles(fileSystem.CacheFolderPath, false)
                    .Where(x => x.EndsWith("_Project"));

                // Each cache file whose path ends in "_Project" supplies a database name. Every
                // file and directory in the cache folder whose path contains that name is
                // collected, for example "x_Project" itself and "x_Project.tmp".
                foreach (var realmDbFilePath in realmDbFiles)
                {
                    var realmDbFileName = Path.GetFileName(realmDbFilePath);

                    // Path.GetFileName yields an empty string for a path ending in a separator;
                    // such entries are skipped.
                    if (string.IsNullOrWhiteSpace(realmDbFileName))
                    {
                        // we should have a file name
                        continue;
                    }

                    // Paths for the realm files.
                    var realmFilePaths = fileSystem
                        .GetDirectoryFiles(fileSystem.CacheFolderPath, false)
                        .Where(x => x.Contains(realmDbFileName));

                    // Paths for realm directory.
                    var realmDirPaths = fileSystem
                        .GetDirectories(fileSystem.CacheFolderPath)
                        .Where(x => x.Contains(realmDbFileName));

                    // The same path can be added more than once when one database name contains
                    // another. DeleteOldCache then skips the repeat through its existence check.
                    filePaths.AddRange(realmFilePaths);
                    dirPaths.AddRange(realmDirPaths);
                }
            }
            catch (Exception)
            {
                // do nothing
            }

            // Paths gathered before an exception are still returned, because the catch does not
            // clear the lists.
            return (filePaths, dirPaths);
        }

        #endregion
    }
}
