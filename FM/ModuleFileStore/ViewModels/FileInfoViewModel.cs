/*
 * View model for the info page of a single file-store file. Creating it starts a background
 * download into DataCache, and RefreshCommand repeats that download. The downloading and
 * downloaded flags drive the share button, the progress label and the property list. InfoChanged
 * tells the page to rebuild that list.
 */
namespace FM.ModuleFileStore.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading.Tasks;
	using FM.ModuleFileStore.Utilities;
	using global::Common.Caching;
	using global::Common.Extensions;
	using global::Common.Utilities;
	using global::Common.ViewModels;
	using Xamarin.Forms;

	public class FileInfoViewModel : ViewModelBase
	{
		public class Property
		{
			public string Name { get; set; }
			public string Value { get; set; }
			public ImageSource ValueIcon { get; set; }
			public bool IsBusy { get; set; }
		}

		public event EventHandler InfoChanged;

		public APP_FileStoreFile File { get; }

		bool downloading;
		bool downloaded;

		public FileInfoViewModel(APP_FileStoreFile file)
		{
			File = file;
			PageTitle = file.Filename;
			RefreshCommand = new Command(() => Task.Run(Download));
			Task.Run(Download);
		}

		string Url => FileStoreUtilities.GetURL(File);

		/// <summary>
		/// Only image files get a thumbnail, loaded directly from the file URL; all other files
		/// show their upper-case extension instead.
		/// </summary>
		public string ThumbnailImageSource => File.GetFileClass() == FileClass.Image ? Url : null;

		/// <summary>
		/// "report.pdf" gives "PDF"; a null name, or a name with no extension, gives an empty
		/// string.
		/// </summary>
		public string FileTypeName => Path.GetExtension(File.Filename ?? "").TrimStart('.').ToUpperInvariant();

		public bool ShowFileTypeName => ThumbnailImageSource == null;

		public bool ShareButtonIsVisible => downloaded;

		public string ShareButtonImage => "Share.png";

		public string ShareButtonText => L.T("Share");

		public string OpenUrlButtonImage => "OpenUrl.png";

		public string OpenUrlButtonText => L.T("Open in browser");

		public string FilePropertyUpdateLabel => downloading ? L.T("Downloading file...") : "";

		/// <summary>
		/// The version and upload-date rows appear only when they are set (above 0, or not the
		/// default date); the last row shows a busy state while the file downloads.
		/// </summary>
		public List<Property> GetProperties()
		{
			var properties = new List<Property>
			{
				new Property { Name = L.T("File name"), Value = File.Filename },
				new Property { Name = L.T("Size"), Value = File.SizeString }
			};
			if (File.Version > 0)
				properties.Add(new Property { Name = L.T("Version"), Value = File.Version.ToString() });
			if (File.Uploaded != default(DateTime))
				properties.Add(new Property { Name = L.T("Uploaded"), Value = File.Uploaded.ToString("g") });
			properties.Add(downloading
				? new Property { Name = L.T("Available offline"), Value = L.T("Downloading"), ValueIcon = "Sync.png", IsBusy = true }
				: new Property { Name = L.T("Available offline"), Value = downloaded ? L.T("Yes") : L.T("No") });
			return properties;
		}

		async Task Download()
		{
			// Prevents a second download from starting while one is running.
			if (downloading)
				return;
			downloaded = DataCache.Instance.Contains(Url);
			try
			{
				if (!downloaded)
				{
					SetDownloading(true);
					downloaded = await DataCache.Instance.DownloadAndAddAsync(Url) != null;
				}
			}
			finally
			{
				// Runs even when the file was already cached or the download threw, so the share
				// button and label are refreshed in every case.
				SetDownloading(false);
			}
		}

		void SetDownloading(bool value)
		{
			downloading = value;
			IsBusy = value;
			OnPropertyChanged(nameof(ShareButtonIsVisible));
			OnPropertyChanged(nameof(FilePropertyUpdateLabel));
			InfoChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
