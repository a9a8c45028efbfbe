/*
 * Shows a folder's contents as a searchable list. The constructor builds a FolderViewModel, and
 * SetupUI binds it, starts a background refresh and then builds the XAML controls. Search text
 * goes to the view model. Selecting a file pushes the page that FileStoreUtilities returns for it.
 */
using System;
using Common.Controls;
using Common.Utilities;
using FM.ModuleFileStore.Utilities;
using FM.ModuleFileStore.ViewModels;
using Xamarin.Forms;
using Common.Extensions;
using Common.Views;
using BimServer.Rendering;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Newtonsoft.Json;
using Common.Controls.Cells;

namespace FM.ModuleFileStore.Views {
    public partial class FolderPage : ExtendedContentPage {

		FolderViewModelBase ViewModel;

		public FolderPage(APP_FileStoreFolderTypeEnum type, APP_FileStoreFolder folder = null, string pageTitle = null)
            : base() {

			var vm = new FolderViewModel(type, folder, pageTitle);
            SetupUI(vm);
        }

		void SetupUI(FolderViewModelBase viewModel, bool showTitleButton = false) {
			this.SetViewModel(viewModel);

			this.ViewModel = viewModel;

			// The refresh runs off the UI thread and is not awaited, so it may still be running
			// when InitializeComponent builds the controls. Only faults reach ReportError.
			Task.Run(() => ViewModel.Update(true)).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);

			InitializeComponent();

			if (showTitleButton) {
				NavigationPage.SetBackButtonTitle(this, L.T("Back"));
				this.SetToolbarTitleCommand(new ClickCommand(ToolbarTitleClicked));
			}

			SetupToolbarItems();

		}

        void SetupToolbarItems() {

        }

        #region Search
        void SearchTextChanged(object sender, TextChangedEventArgs args) {
			ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e) {
			(sender as SearchBar).Unfocus();
        }
        #endregion

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {

			// If the selection is cleared, or the item's Data is not an APP_FileStoreFile, this
			// gives null and nothing opens.
			var item = (FolderListView.SelectedItem as FileStoreListItem)?.Data as APP_FileStoreFile;
			if (item == null) {
				return;
			}

			var page = await FileStoreUtilities.GetFilePage(item, false);

			if (page is GalleryPage gp) {
				gp.Closed += GalleryPage_Closed;	
			}

			await Navigation.PushAsyncFixed(page);
		}

        /// <summary>
        /// Unsubscribing first means each gallery pops the page once, even if Closed is raised
        /// again.
        /// </summary>
        void GalleryPage_Closed(object sender, EventArgs e) {
			(sender as GalleryPage).Closed -= GalleryPage_Closed;
			Navigation.PopAsyncFixed();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
			// Clearing the selection lets the same file be opened again after returning;
			// OnItemSelected ignores the resulting null selection.
			FolderListView.SelectedItem = null;

			ViewModel.UpdateStatus();
		}

        public async void DropDown_OnTapping(object sender, EventArgs e) {
        }

		void UploadPage_Popped(object sender, EventArgs e) {
		}

        async void ToolbarTitleClicked() {
        }

        private void SearchOnFocused(object sender, FocusEventArgs e) {

		}

        public override string ToString() {
            return base.ToString() + " " + ViewModel.Description;
        }

        public override void DisposePage() {
            StatusBar?.Dispose();
        }
    }
}
