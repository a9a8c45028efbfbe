/*
 * Downloads the data needed to work offline as a chain of steps: work order folders, buildings,
 * organisation, layer fields, then each offline folder's work order list and its content with
 * reports and photos. DownloadNext drives the chain and runs the first unfinished step. Each step
 * subscribes to a cache's CacheChanged event and starts an update. Its handler marks the step
 * done, unsubscribes and calls DownloadNext again. The bool flags and the per-folder counters
 * record how far the chain has got, and IsActivated gates every step. End, a failed folder request
 * and CheckComplete each clear IsActivated and raise Cancelled, Failed or Completed to tell the
 * view the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    internal class OfflineViewModel : ViewModelBase
    {
        /// <summary>
        /// Makes the photo increment and the last-photo check one step, so only the callback that
        /// brings the count to the total continues the chain.
        /// </summary>
        private readonly object photoLocker = new object();

        /// <summary>
        /// Step flags, each set only by its own cache's CacheChanged handler; DownloadNext stops at
        /// the first one that is still false.
        /// </summary>
        private bool workOrderFoldersDownloaded;
        private bool buildingsDownloaded;
        private bool organisationDownloaded;
        private bool layerFieldsDownloaded;
        /// <summary>
        /// Number of folders finished for each per-folder step; each count is also the index into
        /// workOrderFolders of the next folder to fetch.
        /// </summary>
        private int workOrderListsDownloaded;
        private int workOrderFolderContentDownloaded;
        /// <summary>
        /// Reset for each folder's content response; photosTotal is that response's photo count.
        /// </summary>
        private int photosDownloaded;
        private int photosTotal;
        /// <summary>
        /// Folders marked AvailableForOffline that are not headers; null until the folder step
        /// finishes, which is why UpdateProgress falls back to a count of 1.
        /// </summary>
        private List<WorkOrderFolder> workOrderFolders;

        private ICommand _CancelCommand;
        private string _Title;
        private string _Detail = " ";
        private double _Progress;
        private bool _isActivated;

        public OfflineViewModel()
        {
            // Construction starts the download at once; the cancel command only deactivates and
            // reports cancellation.
            CancelCommand = new Command(End);
            Begin();
        }

        public event EventHandler Cancelled;

        public event EventHandler Completed;

        public event EventHandler Failed;

        public ICommand CancelCommand
        {
            get => _CancelCommand;
            private set
            {
                if (Equals(_CancelCommand, value))
                {
                    return;
                }
                _CancelCommand = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Title = value;
                OnPropertyChanged();
            }
        }

        public string Detail
        {
            get => _Detail;
            set
            {
                if (string.Equals(_Detail, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Detail = value;
                OnPropertyChanged();
            }
        }

        public double Progress
        {
            get => _Progress;
            set
            {
                // Changes smaller than 0.1 are dropped, so the bar moves in steps of at least 0.1:
                // from 0.3, a computed 0.35 is ignored while 0.41 is shown.
                if (Math.Abs(_Progress - value) < 0.1)
                {
                    return;
                }

                _Progress = value;
                OnPropertyChanged();
            }
        }

        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (Equals(_isActivated, value))
                {
                    return;
                }

                _isActivated = value;
                OnPropertyChanged();
            }
        }

        public void Begin()
        {
            // Prevents a second chain from starting while one is running.
            if (IsActivated)
            {
                return;
            }
            IsActivated = true;
            DownloadNext();
        }

        public void End()
        {
            // Requests already started are not stopped; when their handlers fire, DownloadNext
            // returns after updating progress because IsActivated is false.
            IsActivated = false;
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Weighs the finished stages: 0.1 each for folders, buildings and layer fields, and 0.7
        /// spread over folder contents; the organisation step and photos add nothing. Example:
        /// those three done and 2 of 4 folders fetched gives 0.3 + 0.7 × 0.5 = 0.65.
        /// </summary>
        private void UpdateProgress()
        {
            var folderProgress = workOrderFoldersDownloaded ? 1 : 0;
            var buildingsProgress = buildingsDownloaded ? 1 : 0;
            var layerFieldsProgress = layerFieldsDownloaded ? 1 : 0;
            // Before the folder list exists the divisor is 1; the content count is still 0 then,
            // so this part adds nothing.
            var totalFolders = workOrderFolders?.Count ?? 1;
            var divisorProgress = 1.0d / totalFolders;
            var folderContentProgress = workOrderFolderContentDownloaded * divisorProgress;
            var progress = 0.1 * folderProgress
                    + 0.1 * buildingsProgress
                    + 0.1 * layerFieldsProgress
                    + 0.7 * folderContentProgress
                ;
            // An empty folder list makes the divisor infinite, and 0 × infinity is NaN, which
            // would otherwise be shown.
            if (double.IsNaN(progress))
            {
                progress = 0;
            }
            // Keeps the bar from moving backwards.
            Progress = Math.Max(progress, Progress);
        }

        /// <summary>
        /// Re-entered from every completion handler; each call runs the first unfinished step and
        /// returns, and the chain resumes when that step's handler calls back.
        /// </summary>
        private void DownloadNext()
        {
            UpdateProgress();
            if (!IsActivated)
            {
                return;
            }

            DownloadWorkOrderFolders();
            if (!workOrderFoldersDownloaded)
            {
                return;
            }

            DownloadBuildings();
            if (!buildingsDownloaded)
            {
                return;
            }

            DownloadOrganisation();
            if (!organisationDownloaded)
            {
                return;
            }

            DownloadLayerFields();
            if (!layerFieldsDownloaded)
            {
                return;
            }

            DownloadWorkOrderLists();
            // workOrderFolders is set by the folder handler before it calls back, so it is not
            // null from here on; an empty list passes straight through to CheckComplete.
            if (workOrderListsDownloaded != workOrderFolders.Count)
            {
                return;
            }

            DownloadWorkOrderFolderContent();
            if (workOrderFolderContentDownloaded != workOrderFolders.Count)
            {
                return;
            }

            CheckComplete();
        }

        private void DownloadWorkOrderFolders()
        {
            if (!IsActivated || workOrderFoldersDownloaded)
            {
                return;
            }
            Title = L.T("Downloading project setup") + " ...";

            // Subscribing before Update means a change raised by the update is not missed.
            UserCache.Instance.WorkOrderFolderCache.CacheChanged += WorkOrderFolder_CacheCacheChanged;
            UserCache.Instance.WorkOrderFolderCache.Update(false, true);
        }

        private void WorkOrderFolder_CacheCacheChanged(object sender, object e)
        {
            workOrderFoldersDownloaded = true;
            // Unsubscribing keeps later changes of the same cache from re-entering DownloadNext.
            UserCache.Instance.WorkOrderFolderCache.CacheChanged -= WorkOrderFolder_CacheCacheChanged;
            workOrderFolders = UserCache.Instance.WorkOrderFolderCache.Folders.Where(x => x.AvailableForOffline && !x.IsHeader)
                .ToList();
            DownloadNext();
        }

        private void DownloadBuildings()
        {
            if (!IsActivated || buildingsDownloaded)
            {
                return;
            }
            Detail = Language.Translate("Buildings");

            BuildingCache.Instance.CacheChanged += BuildingCache_CacheChanged;
            BuildingCache.Instance.Update(false, true);
        }

        private void BuildingCache_CacheChanged(object sender, object e)
        {
            buildingsDownloaded = true;
            BuildingCache.Instance.CacheChanged -= BuildingCache_CacheChanged;
            DownloadNext();
        }

        private void DownloadOrganisation()
        {
            if (!IsActivated || organisationDownloaded)
            {
                return;
            }
            Detail = Language.Translate("Organization");
            UserCache.Instance.OrganisationCache.CacheChanged += OrganisationCache_CacheChanged;
            UserCache.Instance.OrganisationCache.Update(false, true);
        }

        private void OrganisationCache_CacheChanged(object sender, object e)
        {
            organisationDownloaded = true;
            UserCache.Instance.OrganisationCache.CacheChanged -= OrganisationCache_CacheChanged;
            DownloadNext();
        }

        private void DownloadLayerFields()
        {
            if (!IsActivated || layerFieldsDownloaded)
            {
                return;
            }
            Detail = Language.Translate("Layer fields");
            LayerFieldCache.Instance.CacheChanged += LayerFieldCacheCacheChanged;
            LayerFieldCache.Instance.Update(false, true);
        }

        private void LayerFieldCacheCacheChanged(object sender, object e)
        {
            layerFieldsDownloaded = true;
            LayerFieldCache.Instance.CacheChanged -= LayerFieldCacheCacheChanged;
            DownloadNext();
        }

        private void DownloadWorkOrderLists()
        {
            if (!IsActivated)
            {
                return;
            }
            if (workOrderFolders.Count == workOrderListsDownloaded)
            {
                return;
            }
            if (workOrderFolders.Count > workOrderListsDownloaded)
            {
                // The counter doubles as the index, so folders are fetched in list order, one per
                // handler call.
                var workOrderFolder = workOrderFolders[workOrderListsDownloaded];
                Detail = Language.Translate("Work order lists");
                // The list cache is pointed at one folder at a time, and the next folder is set
                // only after this update's handler has run.
                UserCache.Instance.WorkOrderListCache.Folder = workOrderFolder;
                UserCache.Instance.WorkOrderListCache.CacheChanged += WorkOrderList_CacheCacheChanged;
                UserCache.Instance.WorkOrderListCache.Update(false, true);
            }
        }

        private void WorkOrderList_CacheCacheChanged(object sender, object e)
        {
            workOrderListsDownloaded++;
            UserCache.Instance.WorkOrderListCache.CacheChanged -= WorkOrderList_CacheCacheChanged;
            DownloadNext();
        }

        private void DownloadWorkOrderFolderContent()
        {
            if (!IsActivated)
            {
                return;
            }

            if (workOrderFolders.Count == workOrderFolderContentDownloaded)
            {
                return;
            }

            if (workOrderFolders.Count > workOrderFolderContentDownloaded)
            {
                var workOrderFolder = workOrderFolders[workOrderFolderContentDownloaded];
                var header = UserCache.Instance.WorkOrderFolderCache.GetHeaderOfFolder(workOrderFolder);

                Title = Language.Translate("Downloading work orders") + " ...";
                Detail = workOrderFolder.Name;
                if (header != null)
                {
                    Detail += " (" + header + ")";
                }
                try
                {
                    // The first delegate acts as the failure path: it ends the chain and raises
                    // Failed. The second receives the folder's reports and photo ids.
                    WS.S.BeginGetOfflinePMFolder(workOrderFolder.FolderID, delegate
                    {
                        IsActivated = false;
                        Failed?.Invoke(this, EventArgs.Empty);
                    }, delegate(ResponseOfflinePMFolder httpWorkOrders)
                    {
                        // Counted before the photos load, but DownloadNext is called only once
                        // they are all done, so the next folder waits for them.
                        workOrderFolderContentDownloaded++;
                        foreach (var report in httpWorkOrders.Reports)
                        {
                            UserCache.Instance.PMReportCache.SaveReport(report.ObjectType, report.MasterID,
                                report.Report, report.WorkOrderMobile, report.TicketMobile);
                        }

                        // With no photos, nothing else would call DownloadNext, so it is called
                        // here.
                        if (httpWorkOrders.Photos == null || httpWorkOrders.Photos.Count == 0)
                        {
                            DownloadNext();
                            return;
                        }

                        photosTotal = httpWorkOrders.Photos.Count;
                        photosDownloaded = 0;

                        foreach (var photoId in httpWorkOrders.Photos)
                        {
                            // Both callbacks count the photo the same way, so the folder finishes
                            // whichever of them fires for each photo.
                            PhotoCache.Instance.DownloadAndAdd(photoId, (e, id) =>
                            {
                                if (!IsActivated)
                                {
                                    return;
                                }
                                // Photos are not part of the progress formula, so this only
                                // re-applies the current stage totals.
                                UpdateProgress();
                                var done = false;
                                lock (photoLocker)
                                {
                                    photosDownloaded++;
                                    done = photosDownloaded == photosTotal;
                                }

                                if (done)
                                {
                                    DownloadNext();
                                }
                            }, (x) =>
                            {
                                if (!IsActivated)
                                {
                                    return;
                                }

                                UpdateProgress();
                                var done = false;
                                lock (photoLocker)
                                {
                                    photosDownloaded++;
                                    done = photosDownloaded == photosTotal;
                                }

                                if (done)
                                {
                                    DownloadNext();
                                }
                            });
                        }
                    });
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// IsActivated is cleared before Completed is raised, so any later DownloadNext stops at
        /// its guard.
        /// </summary>
        private void CheckComplete()
        {
            if (!IsActivated)
            {
                return;
            }
            IsActivated = false;
            Completed?.Invoke(this, EventArgs.Empty);
            Detail = " ";
        }
    }
}
