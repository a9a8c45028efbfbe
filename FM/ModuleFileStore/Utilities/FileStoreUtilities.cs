namespace FM.ModuleFileStore.Utilities
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using global::Common.Controls;
	using global::Common.Extensions;
	using global::Common.Models;
	using global::Common.Utilities;
	using global::Common.ViewModels;
	using global::Common.Views;
	using FM.Database;
	using FM.ModuleFileStore.ViewModels;
	using FM.ModuleFileStore.Views;
	using Xamarin.Forms;

	/// <summary>
	/// Utilities class - needed for file indexing and management
	/// </summary>
	internal class FileStoreUtilities
	{
		/// <summary>
		/// Returns the file type (image/pdf/html/...) of the passed in file.
		/// </summary>
		/// <param name="file">File object</param>
		/// <returns>FileType enum value</returns>
		public static FileType GetFileType(APP_FileStoreFile file)
		{
			return FileUtilities.GetFileType(file.Filename);
		}

		/// <summary>
		/// Returns the FileClass of the passed in file object, which determines the general class of the file type.
		/// A file can have one class like text, but multiple file types, like html, css, plain text files.
		/// </summary>
		/// <param name="file">APP_FileStoreFile object</param>
		/// <returns>FileClass enum value</returns>
		public static FileClass GetFileClass(APP_FileStoreFile file)
		{
			// HTML files are treated as text.
			var classType = FileUtilities.GetFileClass(file.GetFileType());
			if (classType == FileClass.HTML)
				return FileClass.Text;
			return classType;
		}

		/// <summary>
		/// Returns the URL that can be used to download the original file.
		/// </summary>
		/// <param name="file">APP_FileStoreFile object</param>
		/// <returns>URL to get the file from</returns>
		public static string GetURL(APP_FileStoreFile file)
		{
			return GetURL(file.DownloadURL);
		}

		/// <summary>
		/// Returns the URL that can be used to download the original file.
		/// </summary>
		/// <param name="downloadURL">Download URL of the file</param>
		/// <returns>URL to get the file from</returns>
		public static string GetURL(string downloadURL)
		{
			return downloadURL;
		}

		/// <summary>
		/// Returns the GalleryItem object for the passed in file so that it can be shown in the main file gallery. This object can be used for the main image gallery, like on the start page.
		/// </summary>
		/// <param name="imageFile">File object, file type should be image, preferably jpg</param>
		/// <returns>GalleryItem for the passed in file.</returns>
		public static GalleryItem GetGalleryItem(APP_FileStoreFile imageFile)
		{
			// Data carries the file so the gallery's info button can find it again.
			return new GalleryItem(imageFile.GetGalleryItemFilePath(), imageFile.Caption) { Data = imageFile };
		}

		/// <summary>
		/// Returns the name of the icon to go with this file's type.
		/// </summary>
		/// <param name="file">FileStoref object</param>
		/// <returns>string name of icon. There  must be an icon file called the passed name + the platform specific extension (ie. iPhone/Retina.png or Android/.png)</returns>
		public static string GetIcon(APP_FileStoreFile file)
		{
			return FileUtilities.GetFileIcon(file.GetFileType());
		}

		/// <summary>
		/// Returns a Page that shows the information and allows the user to see the file, taking into account different file types. Images are shown in a gallery, pdfs in a pdf viewer, other files on an info page.
		/// </summary>
		/// <param name="file">APP_FileStoreFile object</param>
		/// <param name="modal">State if the file should be shown as a modal page or as a push page in the navigation queue</param>
		/// <param name="relatedGalleryItems">List of gallery items for this file. If other files for the same title should be included in the gallery</param>
		/// <returns>Page object that can be shown in a Navigation control</returns>
		public static async Task<Page> GetFilePage(APP_FileStoreFile file, bool modal = true, List<GalleryItem> relatedGalleryItems = null)
		{
			var fileClass = file.GetFileClass();
			var fileType = file.GetFileType();
			// The image check comes before the PDF check, and any other type gets the info page.
			// Without related items the gallery shows only this file.
			if (fileClass == FileClass.Image)
			{
				return GetImagePage(file, modal, relatedGalleryItems ?? new List<GalleryItem> { GetGalleryItem(file) });
			}
			else if (fileType == FileType.PDF)
			{
				return GetPDFPage(file, modal);
			}

			return new FileInfoPage(file, modal);
		}

		private static Page GetImagePage(APP_FileStoreFile file, bool modal, List<GalleryItem> galleryItems)
		{
			// Modal pages close with an X on the left and use light status bar content. Pushed
			// pages use a back button and dark content.
			var pageStyle = modal ? PageStyle.CloseToLeft : PageStyle.Push;
			var closeStyle = modal ? CloseStyle.XToLeft : CloseStyle.BackToRight;
			var infoButton = new ToolbarItem { Icon = modal ? "InfoWhite.png" : "InfoBlack.png", Command = new ClickCommand(InfoClicked) };
			var galleryPage = new GalleryPage(file.GetGalleryItemFilePath(), galleryItems, new List<ToolbarItem> { infoButton }, pageStyle, closeStyle);
			galleryPage.SetStatusBarStyleiOS(pageStyle == PageStyle.CloseToLeft ? ContentPageExtensions.StatusBarStyleiOSEnum.LightContent : ContentPageExtensions.StatusBarStyleiOSEnum.DarkContent);
			return galleryPage;
		}

		/// <summary>
		/// The info page is always modal, wrapped in a navigation page so it gets a toolbar.
		/// </summary>
		private static void InfoClicked(APP_FileStoreFile file)
		{
			var page = new FileInfoPage(file, true);
			CalbedexUtil.GetCurrentPage().Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page), true);
		}

		/// <summary>
		/// The sender must be the GalleryPage. Its current item's Data must be an
		/// APP_FileStoreFile, as GetGalleryItem sets it.
		/// </summary>
		private static void InfoClicked(object sender)
		{
			var galleryPage = sender as GalleryPage;
			var galleryViewModel = galleryPage.BindingContext as GalleryViewModel;
			var file = galleryViewModel.CurrentItem.Data as APP_FileStoreFile;
			InfoClicked(file);
		}

		/// <summary>
		/// Returns a Page that shows the pdf of the passed in file, with a button that opens the file's info page.
		/// </summary>
		/// <param name="file">APP_FileStoreFile object. The filename is used as the title.</param>
		/// <param name="modal">State if the page should be shown as a modal page</param>
		/// <returns>Page</returns>
		private static Page GetPDFPage(APP_FileStoreFile file, bool modal)
		{
			// Puts ".pdf" before the query, e.g. "a/doc?t=1" becomes "a/doc.pdf?t=1". Expects
			// exactly one '?'.
			var url = file.DownloadURL.Split(new[] { "?" }, System.StringSplitOptions.None).FirstOrDefault() + ".pdf";
			var query = file.DownloadURL.Split(new[] { "?" }, System.StringSplitOptions.None).LastOrDefault();

			var model = new PDFViewerViewModel(url + "?" + query, file.Filename);

			var infoButton = new ExtendedToolbarItem
			{
				Order = ToolbarItemOrder.Primary,
				Priority = 1,
				Icon = "Info.png",
				Command = new ClickCommand(() => InfoClicked(file))
			};

			return new PDFViewerPage(model, modal, new[] { infoButton });
		}
	}
}
