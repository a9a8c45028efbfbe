/*
 * Holds the cache set for the signed-in user as a single static Instance, rebuilt by SetUser only
 * when the email or customer id changes. The constructor derives an id from those two strings and
 * uses it to name the settings, the user config and the database file. It then opens two
 * connections and creates or reassigns every cache on them. UpdateUser copies the server's rights
 * and options into Settings, and Initialize uses those flags to decide which caches to update.
 * ClearCaches and LogOut wipe the cached data without dropping the instance.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using FM.Assets.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.Measurements.Caching;
using FM.ModuleFileStore.Caching;
using FM.ModuleFileStore.ViewModels;
using FM.PreventiveMaintenance.Caching;
using FM.Rooms.Caching;
using FM.Service;
using System;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using APP_FileStoreFolder = FM.ModuleFileStore.ViewModels.APP_FileStoreFolder;
using FileCache = FM.ModuleFileStore.Caching.FileCache;
using AssetReportCache = FM.Assets.Caching.AssetReportCache;
using AssetHierarchyCache = FM.Assets.Caching.AssetHierarchyCache;
using AssetRelatedObjectsCache = FM.Asset.Caching.AssetRelatedObjectsCache;
using OrganisationCache = FM.PreventiveMaintenance.Caching.OrganisationCache;
using WorkOrderListCache = FM.PreventiveMaintenance.Caching.WorkOrderListCache;
using PMReportCache = FM.PreventiveMaintenance.Caching.PMReportCache;
using AssetFolderCache = FM.Assets.Caching.AssetFolderCache;
using AssetListCache = FM.Assets.Caching.AssetListCache;
using ProductListCache = FM.Assets.Caching.ProductListCache;

namespace FM.Common.Caching {
    public class UserCache {
        public EventHandler PasswordChanged;

        #region Instance
        private string Email { get; set; }
        private string CustomerID { get; set; }
        public static UserCache Instance { get; private set; }
        /// <summary>
        /// Private, so an instance comes only from SetUser.
        /// </summary>
        private UserCache(string email, string customerID) {
            this.Email = email;
            this.CustomerID = customerID;
            int id = (Email + CustomerID).GetStableHashCode();
            Settings = new UserSettings(id.ToString());
            Settings.Load();

            // UserConfig is a static instance too, so it is replaced along with the user.
            Models.UserConfig.Instance = new Models.UserConfig(id.ToString());
            Models.UserConfig.Instance.Load();

            // Both connections use the same "{id}_User.db3" name but are opened differently. Each
            // cache below is bound to one of them, and they must exist before any cache is
            // constructed.
            cacheDatabase = global::Common.Utilities.Utilities.GetDatabase(id.ToString() + "_User.db3", true);
            this.database = DependencyService.Get<ISQLite>().GetConnection(id.ToString() + "_User.db3");
            // These static singletons are reassigned here so they follow the current user. The
            // remaining caches live as fields of this instance.
            BuildingCache.Instance = new BuildingCache(this.database);
            BuildingPolygonCache.Instance = new BuildingPolygonCache(this.database);
            LayerFieldCache.Instance = new LayerFieldCache(this.database);
            LotCache.Instance = new LotCache(this.database);
            TopicCache.Instance = new TopicCache(cacheDatabase);
            RoomReportCache.Instance = new RoomReportCache(cacheDatabase);
            FloorCache.Instance = new FloorCache(cacheDatabase);
            OrganisationCache = new OrganisationCache(this.database);
            AssetHierarchyCache = new AssetHierarchyCache(this.database);
            this.EstateCache = new EstateCache(cacheDatabase);
            this.BuildingReportCache = new BuildingReportCache(cacheDatabase);
            this.WorkOrderFolderCache = new WorkOrderFolderCache(cacheDatabase);
            WorkOrderListCache = new WorkOrderListCache(cacheDatabase);
            PMReportCache = new PMReportCache(cacheDatabase);
            AssetReportCache = new AssetReportCache(cacheDatabase);
            AssetFolderCache = new AssetFolderCache(cacheDatabase);
            AssetListCache = new AssetListCache(cacheDatabase);
            ProductListCache = new ProductListCache(cacheDatabase);
            AssetRelatedObjectsCache = new AssetRelatedObjectsCache(cacheDatabase);
            this.ContactPersonCache = new ContactPersonCache(cacheDatabase);

            FileCache = new FileCache(cacheDatabase);
            this.FilterItemCache = new FilterItemCache(cacheDatabase);

            FMUtilities.UpdateInfo(FMUtilities.AppType.FM);
        }

        public void MigrateToUserConfig() {
           
        }

        public static void SetUser(string email, string customerID) {
            if (Instance == null || email != Instance.Email || customerID != Instance.CustomerID) {
                if (Instance != null) {
                    // The old connections are closed before the new instance opens connections to
                    // its own file.
                    Instance?.Dispose();
                }

                Instance = new UserCache(email, customerID);
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Each connection is closed inside a lock on itself, the same object the caches lock on,
        /// so no cache operation holding that lock runs while it closes.
        /// </summary>
        private void Dispose() {
            if (database != null) {
                lock (database) {
                    database.CloseConnection();
                    database.Dispose();
                }
            }

            if (cacheDatabase != null) {
                lock (cacheDatabase) {
                    cacheDatabase.CloseConnection();
                    cacheDatabase.Dispose();
                }
            }
        }
        #endregion

        #region Init & updating caches

        /// <summary>
        /// The connection opened through Utilities.GetDatabase and used by most caches. The one
        /// below comes from the ISQLite dependency service.
        /// </summary>
        ExtendedSQLiteConnection cacheDatabase;
        ExtendedSQLiteConnection database;

        public EstateCache EstateCache;
        public BuildingReportCache BuildingReportCache;
        public FileCache FileCache;
        public FilterItemCache FilterItemCache;
        public WorkOrderFolderCache WorkOrderFolderCache;
        public OrganisationCache OrganisationCache;
        public WorkOrderListCache WorkOrderListCache;
        public PMReportCache PMReportCache;
        public AssetReportCache AssetReportCache;
        public AssetHierarchyCache AssetHierarchyCache;
        public AssetFolderCache AssetFolderCache;
        public AssetListCache AssetListCache;
        public ProductListCache ProductListCache;
        public AssetRelatedObjectsCache AssetRelatedObjectsCache;
        public ContactPersonCache ContactPersonCache;
        public UserSettings Settings;


        /// <summary>
        /// Caches for building parts and preventive maintenance are updated only when the matching
        /// Settings flag is set. Those flags are the values loaded in the constructor or written by
        /// UpdateUser.
        /// </summary>
        public void Initialize() {
            BuildingCache.Instance.Update(true, true);
            BuildingPolygonCache.Instance.Update(true, true);
            if (Settings.HasBuildingPartsAccess) {
                Instance.AssetHierarchyCache.Update(true, true);
            }
            if (Settings.HasPreventiveMaintenanceAccess) {
                Instance.OrganisationCache.Update(true, true);
                TopicCache.Instance.Update(true, true);
            }

            LayerFieldCache.Instance.Update(true, true);
            LotCache.Instance.Update(true, true);
            FloorCache.Instance.Update(true, true);
            Instance.EstateCache.Update(true, true);
            Instance.ContactPersonCache.Update(true, true);

            // LogOut sets the last used building to -1, so after a logout the room report is
            // skipped here.
            if (UserConfig.Instance.LastUsedBuildingMasterID > 0) {
                // The placement is set first so the following Update works on the last used
                // building and floor.
                RoomReportCache.Instance.UpdatePlacement(UserConfig.Instance.LastUsedBuildingMasterID, UserConfig.Instance.LastUsedFloorMasterID);
                RoomReportCache.Instance.Update(true, true);
            }
        }

        public void CheckUserPermissions(Action<Exception, System.Xml.Linq.XElement> failedCallback) {
            // On success the returned user goes straight into UpdateUser. Failures go to the
            // caller's callback.
            WS.S.BeginCheckUserRights(failedCallback, UpdateUser);
        }

        public void UpdateUser(UserMobile user) {
            global::Common.Utilities.Language.LoadFromString("da-dk", user.Language);

            // The email is stored lower-cased.
            global::Common.Models.UserData.Email = user.Email.ToLower();
            global::Common.Models.UserData.DisplayedName = user.Name;
            global::Common.Models.UserData.SiteRightsID = user.SiteRightsID;
            global::Common.Models.UserData.SaveSettings();

            Settings.IsExternal = user.IsExternalMobileUser;
            Settings.IsQRCheckInEnabled = user.IsQRCheckInEnabled;
            Settings.IsDispatcher = user.IsDispatcher;
            Settings.CompanyHasDispatcher = user.CompanyHasDispatcher;
            Settings.CompanyRequiresApproval = user.CompanyRequiresApproval;
            Settings.CompanyUserMasterId = user.CompanyUserMasterId;
            Settings.HasBuildingPartsAccess = user.HasBuildingParts;
            Settings.HasPreventiveMaintenanceAccess = user.HasPreventiveMaintenance;
            Settings.HasHelpdeskAccess = user.HasHelpdeskAccess;
            Settings.AllowEditPreventiveMaintenance = user.AllowEditPreventiveMaintenance;
            Settings.AllowEditHelpDesk = user.AllowEditHelpDesk;
            Settings.AllowEditBuildingParts = user.AllowEditBuildingParts;
            Settings.AllowEditBuildingMass = user.AllowEditBuildingMass;
            Settings.IsPreventiveMaintenanceAdmin = user.IsPreventiveMaintenanceAdmin;
            Settings.IsHelpDeskAdmin = user.IsHelpDeskAdmin;
            Settings.IsHelpdeskQrEnabled = user.IsHelpdeskQrEnabled;
            Settings.IsPreventiveMaintenanceQrEnabled = user.IsPreventiveMaintenanceQrEnabled;
            Settings.IncludeInvoices = user.IncludeInvoices;
            Settings.UseProjectForAllWorkorders = user.UseProjectForAllWorkorders;
            Settings.UseProjectForBudgetAndInvoice = user.UseProjectForBudgetAndInvoice;
            Settings.TaskCompletion_CustomLabel = user.TaskCompletion_CustomLabel;
            Settings.TaskCompletion_CustomButton = user.TaskCompletion_CustomButton;
            Settings.HasSpaceManagementAccess = user.HasSpaceManagementAccess;
            Settings.AllowSpaceManagement = user.AllowSpaceManagement;
            Settings.HasDrawingAccess = user.HasDrawingAccess;
            Settings.TimeRegistrationRequired = user.TimeRegistrationRequired;
            Settings.IsTimeAccountRequired = user.IsTimeAccountRequired;
            Settings.ShowTimeRegistrationAndCommentOnComplete = user.ShowTimeRegistrationAndCommentOnComplete;
            Settings.ARModeEnabled = user.ARModeEnabled;
            Settings.AllowEditMeters = user.AllowEditMeters;
            Settings.MultiAccountLimit = user.MultiAccountLimit;
            Settings.UseAccountForAllWorkOrders = user.UseAccountForAllWorkOrders;
            Settings.NumberOfLayerfieldsOnBuilding = user.NumberOfLayerfieldsOnBuilding;

            // When the server sends no model list, RequiresCameraFix keeps its previous value.
            // Otherwise it is set by an exact match of this device's model string.
            if (user.ModelsRequiringCameraFix != null) {
                string model = DependencyService.Get<IAppUtils>().GetDeviceModel();
                Settings.RequiresCameraFix = user.ModelsRequiringCameraFix.Contains(model);
            }

            // All the flags above are persisted in one Save after they have been assigned.
            Settings.Save();
            FMUtilities.UpdateInfo(FMUtilities.AppType.FM);
        }
        #endregion

        /// <summary>
        /// Each call builds a new cache and replaces the AssetReportCache field. ClearCaches
        /// therefore reaches the latest one, while earlier returned objects stay with their
        /// callers.
        /// </summary>
        public AssetReportCache GetAssetReportCache(int assetMasterID) {
            AssetReportCache cache = new AssetReportCache(cacheDatabase);
            cache.MasterID = assetMasterID;
            this.AssetReportCache = cache;
            return cache;
        }

        /// <summary>
        /// Retargets and returns the one shared FileCache, so a later call also changes the folder
        /// seen by anyone holding an earlier result.
        /// </summary>
        public FileCache GetFileStoreFileCache(APP_FileStoreFolder folder) {
            FileCache.ContainerID = folder.ID;
            FileCache.FolderType = folder.FolderType;
            FileCache.FolderName = folder.Name;
            return FileCache;
        }

        #region Cache utilities

        /// <summary>
        /// Unlike Initialize, this updates the preventive maintenance and asset hierarchy caches
        /// without checking the access flags, and it passes false as the first argument.
        /// </summary>
        public void RefreshCaches() {
            BuildingCache.Instance.Update(false, true);
            BuildingPolygonCache.Instance.Update(false, true);
            LotCache.Instance.Update(false, true);
            LayerFieldCache.Instance.Update(false, true);
            TopicCache.Instance.Update(false, true);
            RoomReportCache.Instance.Update(false, true);
            FloorCache.Instance.Update(false, true);
            this.EstateCache.Update(false, true);
            OrganisationCache.Update(false, true);
            AssetHierarchyCache.Update(false, true);
            this.ContactPersonCache.Update(false, true);
        }

        public void ClearCaches() {
            BuildingCache.Instance.Clear();
            BuildingPolygonCache.Instance.Clear();
            LotCache.Instance.Clear();
            LayerFieldCache.Instance.Clear();
            TopicCache.Instance.Clear();
            RoomReportCache.Instance.Clear();
            FloorCache.Instance.Clear();
            this.EstateCache.Clear();
            this.BuildingReportCache.Clear();
            this.WorkOrderFolderCache.Clear();
            OrganisationCache.Clear();
            WorkOrderListCache.Clear();
            PMReportCache.Clear();
            AssetReportCache.Clear();
            AssetHierarchyCache.Clear();
            AssetFolderCache.Clear();
            AssetListCache.Clear();
            ProductListCache.Clear();
            AssetRelatedObjectsCache.Clear();
            this.ContactPersonCache.Clear();
        }

        /// <summary>
        /// Only the cached data and the remembered selections are wiped. Instance and its
        /// connections stay open, so a SetUser with the same credentials reuses them.
        /// </summary>
        public static void LogOut() {
            if (Instance == null) {
                return;
            }

            Instance.ClearCaches();

            // -1 marks "nothing last used". Initialize only acts on values above 0.
            UserConfig.Instance.LastUsedBuildingMasterID = -1;
            UserConfig.Instance.LastUsedClassificationMasterID = -1;
            UserConfig.Instance.LastUsedDrawingBuildingMasterID = -1;
            UserConfig.Instance.LastUsedDrawingFloorMasterID = -1;
            UserConfig.Instance.LastUsedDrawingMasterID = -1;
            UserConfig.Instance.LastUsedFloorMasterID = -1;
            UserConfig.Instance.LastUsedRoomMasterID = -1;
        }
        #endregion
    }
}
