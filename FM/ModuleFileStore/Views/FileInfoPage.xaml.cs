/*
 * Shows a file's properties as a two-column grid of name and value rows, rebuilt on the main
 * thread whenever the view model raises InfoChanged. When opened modally, an OK toolbar item pops
 * the page. Export uses the file's download URL as the data cache key. If the file is already
 * cached, the share sheet opens at once. Otherwise a download popup is pushed, the file is
 * downloaded into the cache, and the popup's view model is told whether it completed or failed;
 * the popup's Succeeded or Closed handler then removes the popups and, on success, shares the
 * cached file.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.ModuleFileStore.ViewModels;
using FM.ModuleFileStore.Utilities;
using Common.Controls;
using Common.Extensions;
using Common.Caching;
using Common.Utilities;
using Common.DependencyServices;
using Common.Views;
using Common.ViewModels;
using FMApp.Common.ViewModels;

namespace FM.ModuleFileStore.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FileInfoPage : ExtendedContentPage
	{
		
		/// <summary>
		/// DisposePage passes this key to CachedImage.DisposeImagesWithTag, so all images tagged
		/// with it are released together.
		/// </summary>
		public static readonly string DisposeInfoImageTag = "dispose_info_image_tag";

		FileInfoViewModel ViewModel;

		public FileInfoPage(APP_FileStoreFile file, bool modal = true)
		{
			var vm = new FileInfoViewModel(file);
			Init(vm, modal);
        }

        private void Init(FileInfoViewModel viewModel, bool modal)
        {
			ViewModel = viewModel;
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against this view model as soon as they are created.
            BindingContext = ViewModel;

            InitializeComponent();

			// The handler is subscribed before the first fill, so an InfoChanged raised afterwards
			// triggers a rebuild.
			ViewModel.InfoChanged += ViewModel_InfoChanged;

			// This must follow InitializeComponent, because PropertiesGrid is assigned there.
			SetPropertyItems();

            if (modal)
                AddCloseButton();
        }

        private void AddCloseButton()
        {
            var closeButton = new ToolbarItem
            {
                Text = "OK".T(),
                Priority = 1,
                Order = ToolbarItemOrder.Primary,
                Command = new ClickCommand(Ok_Clicked)
            };

            ToolbarItems.Add(closeButton);
        }

        private void ViewModel_InfoChanged(object sender, EventArgs e)
		{
			// Marshals the rebuild onto the main thread, since the grid's children and definitions
			// are UI objects.
			Device.BeginInvokeOnMainThread(SetPropertyItems);
        }

		private void SetPropertyItems()
		{
			var properties = ViewModel.GetProperties();
			// A null or empty list returns early and keeps whatever grid was last built.
			if (properties is null || !properties.Any()) return;

			// All children, rows and columns are cleared, so a rebuild never stacks new rows on
			// top of stale ones.
			PropertiesGrid.Children.Clear();
			PropertiesGrid.RowDefinitions.Clear();
			PropertiesGrid.ColumnDefinitions.Clear();

            // The star weights split the width 40/60; for example, 300 units gives 120 to names
            // and 180 to values.
            PropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            PropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });


            for (int i = 0; i < properties.Count; i++)
            {
				// Each property adds one auto-height row at index i, so the grid's rows match the
				// list's order.
				PropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var p = properties[i];

	            var nameLabel = new Label { Text = p.Name, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.End };
                var valueLabel = new Label { Text = p.Value, TextColor = Color.Black };


                View value;
                // With an icon, the value becomes a horizontal stack of the icon and the label,
                // and the icon's rotation follows IsBusy.
                if (p.ValueIcon != null)
                {
					var icon = new Image { Source=p.ValueIcon, VerticalOptions = LayoutOptions.Center };
                    icon.SetRotate(p.IsBusy);
                    
                    var stackLayout = new StackLayout{Orientation=StackOrientation.Horizontal};
                    stackLayout.Children.Add(icon);
                    stackLayout.Children.Add(valueLabel);

                    value = stackLayout;
                }
                else
                {
					value = valueLabel;
                }

                PropertiesGrid.AddChild(nameLabel,i,0);
                PropertiesGrid.AddChild(value,i,1);
            }
		}

        private void Ok_Clicked()
        {
            Navigation.PopModalAsyncFixed(true);
        }

        private void OpenUrl_Clicked(object sender, EventArgs e)
        {
            // Opens the address built by FileExtensions.GetURL outside the app.
            Device.OpenUri(new Uri(FileExtensions.GetURL(ViewModel.File)));
        }

        private async void Export_Clicked(object sender, EventArgs e)
        {
            var filePath = ViewModel.File.DownloadURL;

            if (DataCache.Instance.Contains(filePath))
            {
                OpenShareSheet(ViewModel.File);
            }
            else
            {
                var downloadViewModel = new DownloadReportViewModel();
                var downloadPage = new ActivityPopupPage(downloadViewModel, true);
                // Both handlers are attached before the popup is shown, so its first event is not
                // missed.
                downloadPage.Closed += DownloadPage_Closed;
                downloadPage.Succeeded += DownloadPage_Succeeded;
                await Navigation.PushPopupAsyncFixed(downloadPage);

                // A null result from DownloadAndAddAsync is treated as a failed download.
                if (await DataCache.Instance.DownloadAndAddAsync(filePath) != null)
                    downloadViewModel.Completed();
                else
                    downloadViewModel.OnFailed();
            }
        }

		public override void DisposePage()
		{
			CachedImage.DisposeImagesWithTag(FileInfoPage.DisposeInfoImageTag);
		}

        void DownloadPage_Succeeded(object sender, EventArgs e)
        {
			var downloadPage = (ActivityPopupPage)sender;

			// Detaching both handlers means each popup is acted on only once, whichever event
			// fires first.
			downloadPage.Closed -= DownloadPage_Closed;
            downloadPage.Succeeded -= DownloadPage_Succeeded;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAllPopupAsyncFixed(true);

                var path = ViewModel.File.DownloadURL;

                // The cache is checked again here, because a success signal alone does not
                // guarantee that the file is present; a missing file is reported and shown as an
                // alert.
                if (!DataCache.Instance.Contains(path))
                {
                    CalbedexUtil.ReportError(new Exception($"DownloadPage_Succeeded: file does not exists"), new string[] { path });
                    await DisplayAlert("Error".T(), "An error occurred while preparing the file.".T(), "OK".T());
                }
                else
                {
                    OpenShareSheet(ViewModel.File);
                }
            });
        }

        void DownloadPage_Closed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            var downloadPage = (ActivityPopupPage)sender;

			downloadPage.Closed -= DownloadPage_Closed;
			downloadPage.Succeeded -= DownloadPage_Succeeded;

            // A closed popup only dismisses the popups and shares nothing.
            Device.BeginInvokeOnMainThread(() => Navigation.PopAllPopupAsyncFixed(true));
        }

		void OpenShareSheet(APP_FileStoreFile file)
		{
            var downloadUrl = file.DownloadURL;
			// The cache maps the download URL to a local path, and that path is shared under the
			// file's own name.
			string localFile = DataCache.Instance.GetLocalFilePath(downloadUrl);
			AppUtils.OpenShareSheet(file.Filename, localFile, false);
        }
	}
}
