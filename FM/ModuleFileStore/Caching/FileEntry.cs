/*
 * One SQLite row per cached file, with the file itself as Data and copied columns for filtering.
 * ContainerID comes from the file's FolderID.
 */
namespace FM.ModuleFileStore.Caching
{
	using System;
	using global::Common.Caching;
	using FM.ModuleFileStore.ViewModels;

	internal class FileEntry : CacheEntry<APP_FileStoreFile>
	{
		public int ContainerID { get; set; }
		public int AssetMasterID { get; set; }
		public int UploadID { get; set; }
		public int? DrawingID { get; set; }
		public DateTime? LastTouched { get; set; }
		public Int32 FolderType { get; set; }
		public String SearchString { get; set; }

		public FileEntry() { }

		public FileEntry(APP_FileStoreFile file)
		{
			ContainerID = file.FolderID;
			AssetMasterID = file.AssetMasterID;
			UploadID = file.UploadID;
			DrawingID = file.DrawingID;
			FolderType = (Int32)file.FolderType;
			// SearchString joins filename, description and caption with spaces and lowercases
			// them.
			SearchString = (file.Filename + " " + file.Description + " " + file.Caption).ToLower();
			this.Data = file;
		}
	}
}
