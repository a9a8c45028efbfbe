/*
 * Caches the file list for one folder type and container. LoadRemoteData queries building
 * documents using DocumentFilters plus the folder name as document type, ordered by file name. It
 * maps each result to an APP_FileStoreFile, then sets Files and reports FinishedUpdating.
 * SaveToCache and LoadFromCache store Files as FileEntry rows in SQLite, selected by FolderType
 * and ContainerID.
 */
namespace FM.ModuleFileStore.Caching
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using global::Common.Caching;
	using global::Common.ViewModels;
	using FM.ModuleFileStore.ViewModels;
	using FM.Service;
	using SQLite;
	using Xamarin.Forms;
	using global::Common.Utilities;

	public class FileCache : ProgramCacheBase
	{
		public APP_FileStoreFolderTypeEnum FolderType { get; set; }
		public int ContainerID { get; set; }
		public List<APP_FileStoreFile> Files { get; set; }
		public List<BuildingDocumentInfo> Documents { get; set; }
		public List<FM.Service.RPC_DocumentFilter> DocumentFilters { get; set; }
		public String FolderName { get; set; }

		public FileCache(ExtendedSQLiteConnection database) : base(database)
		{
			// The table is created in the constructor so that later cache reads and writes can
			// query it.
			CreateTableLocked<FileEntry>();
		}

		protected override async void LoadRemoteData()
		{
			var filter = new FM.Service.RPC_DocumentFilter() { Attribute = FM.Service.AttributeNameEnum.DocumentType, Value = FolderName };
			// A copy is taken so that adding the document type filter leaves DocumentFilters
			// unchanged.
			var filters = new List<RPC_DocumentFilter>(DocumentFilters);
			filters.Add(filter);
			var orderBy = FM.Service.AttributeNameEnum.FileName;
			Documents = new List<BuildingDocumentInfo>();
			// Without internet, Documents stays empty, so Files becomes an empty list that is
			// still reported as a finished update. A failed request instead calls LoadRemoteFailed
			// and returns without touching Files.
			if (DependencyService.Get<global::Common.DependencyServices.IAppUtils>().IsInternetAvailable())
				try
				{
					Documents = await FM.Service.WS.S.GetBuildingDocumentsAsync(filters, orderBy);
				}
				catch (Exception e)
				{
					LoadRemoteFailed(e);
					return;
				}

			var fileList = new List<APP_FileStoreFile>();

			foreach (var d in Documents)
			{
				APP_FileStoreFile file;
				file = new APP_FileStoreFile();
				file.Filename = d.Name;
				file.FolderType = APP_FileStoreFolderTypeEnum.Files;
				// Value and unit are joined directly, for example "12" and "MB" give "12MB". When
				// both are null or empty, the translated error text is shown instead.
				file.SizeString = d.FileSizeValue + d.FileSizeUnit;
				if (string.IsNullOrEmpty(file.SizeString))
					file.SizeString = L.T("An error occurred");
				int version;
				// A non-numeric version leaves Version at its default.
				if (int.TryParse(d.Version, out version))
					file.Version = version;
				file.Uploaded = default(DateTime);
				if (d.UploadedDate != null)
					file.Uploaded = d.UploadedDate.Value.ToLocalTime();
				if (WS.CustomerID.Contains("dev"))
				{
					d.DownloadURL = d.DownloadURL.Replace("localhost:51856", "192.168.11.25:45455");
				}

				file.DownloadURL = d.DownloadURL;

				fileList.Add(file);
			}

			SetFiles(fileList);
		}

		private void SetFiles(List<APP_FileStoreFile> files)
		{
			Files = files;
			FinishedUpdating(true);
		}

		protected override void SaveToCache()
		{
			Database.Execute((db) =>
				{
					// LastTouched is carried over from existing rows matched by AssetMasterID, so
					// rewriting the list keeps that value for files that are still present.
					var currentEntries = db.Table<FileEntry>().Where((entry) => entry.FolderType == (Int32)this.FolderType && entry.ContainerID == ContainerID).ToList();
					var existingEntryDictionary = currentEntries.ToDictionary((entry) => entry.AssetMasterID);
					var entries = Files.Select((file) =>
					{
						var newEntry = new FileEntry(file);
						FileEntry oldEntry;
						if (existingEntryDictionary.TryGetValue(file.AssetMasterID, out oldEntry))
						{
							newEntry.LastTouched = oldEntry.LastTouched;
						}
						return newEntry;
					}).ToList();

					// All rows for this folder type and container are deleted and the new list is
					// inserted in the same Execute, so files gone from the server disappear from
					// the cache.
					db.Table<FileEntry>().Delete((entry) => entry.FolderType == (Int32)this.FolderType && entry.ContainerID == ContainerID);
					db.InsertAll(entries);
				});
		}

		protected override bool LoadFromCache()
		{
			return Database.Execute((db) =>
			{
				// True only when at least one cached file exists for this folder type and
				// container.
				Files = db.Table<FileEntry>().Where((x) => x.FolderType == (Int32)this.FolderType && x.ContainerID == ContainerID).Select((x) => x.Data).ToList();
				return Files.Any();
			});
		}

		public void UpdateDetails()
		{
			foreach (var file in Files ?? new List<APP_FileStoreFile>())
			{
				file.UpdateDetail();
			}
		}
	}
}
