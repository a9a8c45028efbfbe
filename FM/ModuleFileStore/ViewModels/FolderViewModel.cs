/*
 * Lists the files of one file-store folder from a FileCache and fills the footer. Update asks the
 * cache to refresh, and the cache's CacheChanged event rebuilds the list items. Status and failure
 * events update the no-data state, the refresh button and the footer texts.
 */
namespace FM.ModuleFileStore.ViewModels
{
	using System.Linq;
	using FM.Common.Caching;
	using FM.ModuleFileStore.Caching;
	using global::Common.Utilities;
	using global::Common.ViewModels;
	using Xamarin.Forms;

	public class FolderViewModel : FolderViewModelBase
	{
		readonly FileCache Cache;

		public FolderViewModel(APP_FileStoreFolderTypeEnum type, APP_FileStoreFolder folder, string pageTitle)
		{
			// A null folder becomes an empty one, and its type has to be set before the cache is
			// looked up.
			folder = folder ?? new APP_FileStoreFolder();
			folder.FolderType = type;
			Cache = UserCache.Instance.GetFileStoreFileCache(folder);

			PageTitle = pageTitle ?? folder.Name;
			Description = folder.Name;
			OrderBy = SortType.SortAlphabetical;
			RefreshCommand = new Command(() => Update(false));
			PullToRefreshCommand = new Command(() =>
			{
				IsPullingToRefresh = true;
				Update(false);
			});

			Cache.CacheChanged += CacheChanged;
			Cache.StatusChanged += (s, e) => UpdateStatus();
			Cache.Failed += (s, e) => UpdateStatus();
		}

		public override void Update(bool loadFromCache)
		{
			Cache.Update(loadFromCache, true);
			UpdateStatus();
		}

		void CacheChanged(object sender, System.EventArgs e)
		{
			Cache.UpdateDetails();
			SetCollectionFromList((Cache.Files ?? Enumerable.Empty<APP_FileStoreFile>()).Select(f => new FileStoreListItem(f)));
			UpdateStatus();
		}

		public override void UpdateStatus()
		{
			UpdateNoDataWithDefaultBehaviour(Cache, L.T("No documents"));
			ShowData = !NoData;
			ShowRefreshButton = Cache.UpdateFailed;
			var count = UngroupedItems?.Count ?? 0;
			FooterText = count + " " + (count == 1 ? L.T("document") : L.T("documents"));
			// An empty file list gives the default date, so there is no footer detail; a null
			// Files list yields null, which also fails the comparison. With 3 files, FooterText
			// reads "3 documents".
			var latest = Cache.Files?.Select(f => f.Uploaded).DefaultIfEmpty().Max();
			FooterDetailText = latest > default(System.DateTime) ? L.T("Latest upload") + " " + latest.Value.ToString("d") : "";
		}
	}
}
