/*
 * Adapts an APP_FileStoreFile to the item shape that a file list binds to; most values are passed
 * through or fixed.
 */
namespace FM.ModuleFileStore.ViewModels
{
	using FM.ModuleFileStore.Utilities;
	using global::Common.Caching;
	using Xamarin.Forms;

	public class FileStoreListItem
	{
		public FileStoreListItem(APP_FileStoreFile file)
		{
			Data = file;
		}

		public APP_FileStoreFile Data { get; }
		public string Icon => FileStoreUtilities.GetIcon(Data);
		public Color IconTintColor => Color.Default;
		public string Text => Data.Filename;
		public Color TextColor => Color.Black;
		public string Description => Data.Description;
		public string Detail => Data.Detail;
		/// <summary>
		/// A null DrawingID compares as false, so only positive IDs show the drawing.
		/// </summary>
		public bool ShowDrawing => Data.DrawingID > 0;
		public bool ShowLocation => false;
		public bool ShowDropDown => false;
		/// <summary>
		/// Queries the cache on every read, so the offline icon reflects downloads only when the
		/// list reads it again.
		/// </summary>
		public bool ShowStatusIcon => DataCache.Instance.Contains(FileStoreUtilities.GetURL(Data));
		public string OfflineStatusIcon => ShowStatusIcon ? "Offline.png" : null;
		public bool OfflineIsBusy => false;
	}
}
