/*
 * Shows one building's detail page and sends the user on from it, while the BuildingPageViewModel
 * holds the data and raises the events. The constructor connects the view model's click events to
 * handlers here, and each handler builds and pushes the next page: asset lists, work-order lists,
 * the building report, contacts, drawings or documents. A photo flow runs camera capture, then a
 * preview page, then SavePicture, and restarts capture if the image is rejected. A gallery flow
 * lets the user mark the current image as the building's favorite through the web service. Several
 * handlers unsubscribe themselves when they run, so repeated flows do not stack up duplicate
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Service;
using FM.Common.Caching;
using FM.Common.ViewModels;
using Common.Views;
using Common.Models;
using Common.Utilities;
using Common.Extensions;
using Common.DependencyServices;
using FMApp.DependencyServices;
using FMApp.PreventiveMaintenance.Views;
using FM.Common.Models;
using FM.ModuleFileStore.ViewModels;
using FMApp.Common.ViewModels;
using Common.ViewModels;
using Plugin.Geolocator;

namespace FMApp.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuildingPage : ContentPage
    {
        /// <summary>
        /// Created once per page in the constructor and used as the BindingContext; every handler
        /// below reads its lists and counts.
        /// </summary>
        BuildingPageViewModel ViewModel;

        /// <summary>
        /// Kept as a field so the floor from the last tap is still available after the awaits in
        /// OnDrawingSelected.
        /// </summary>
        private FloorInfo tappedFloorInfo;

        public BuildingPage(Building building)
        {
            InitializeComponent();

            ViewModel = new BuildingPageViewModel(building);

            ViewModel.OnContactsClicked += ContactsClicked;
            ViewModel.OnEditBuildingClicked += EditBuildingClicked;
            ViewModel.OnWorkOrderTeamInboxClicked += WorkOrdersClicked;
            ViewModel.OnOverdueClicked += OverdueClicked;
            ViewModel.OnTicketTeamInboxClicked += TicketsClicked;
            ViewModel.OnAssetClicked += AssetsClicked;
            ViewModel.OnTakePictureClicked += TakePictureClicked;
            ViewModel.OnOpenGalleryPageClicked += ViewModel_OnOpenGalleryPageClicked;
            ViewModel.OnCameraIconClicked += ViewModel_OnCameraIconClicked;

            // The toolbar is cleared only when both ID lists are null, or both are present and
            // empty. If one is null and the other empty, null?.Count == 0 evaluates to false, so
            // the toolbar items stay.
            if ((building.RelatedContactPersonMasterIDs == null &&  building.RelatedSuppliersContactPersonMasterIDs == null) ||
                ( building.RelatedContactPersonMasterIDs?.Count == 0 &&  building.RelatedSuppliersContactPersonMasterIDs?.Count == 0))
            {
                ToolbarItems.Clear();
            }              

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));

            BindingContext = ViewModel;

            // The handlers are attached before IsPullingToRefresh is set, so PageLoaded or
            // GridButtonsRefreshed raised as a result of that assignment is still received.
            ViewModel.PageLoaded += ViewModel_PageLoaded;
            ViewModel.GridButtonsRefreshed += ViewModel_GridButtonsRefreshed;
            ViewModel.IsPullingToRefresh = true;
            
        }

        /// <summary>
        /// Copies the four counters from the view model onto the grid-button control, which is not
        /// bound to them.
        /// </summary>
        private void ViewModel_GridButtonsRefreshed(object sender, EventArgs e)
        {
            BuildingGridButtons.AmountOfAssets = ViewModel.AmountOfAssets;
            BuildingGridButtons.AmountOfOverdue = ViewModel.AmountOfOverdue;
            BuildingGridButtons.AmountOfTickets = ViewModel.AmountOfTickets;
            BuildingGridButtons.AmountOfWorkOrders = ViewModel.AmountOfWorkOrders;
        }

        private void ViewModel_PageLoaded(object sender, EventArgs e)
        {
            if (DrawingsList != null)
            {
                // Each row is given 40.5 units plus 10 of padding, so the list shows every row
                // without scrolling inside the page. For example, 4 drawings give 4 * 40.5 + 10 =
                // 172.
                DrawingsList.HeightRequest = (ViewModel.DrawingItems.Count * 40.5) + 10;

            }
            if (DocumentsList != null)
            {
                DocumentsList.HeightRequest = (ViewModel.DocumentItems.Count * 40.5) + 10;
            }
        }

        private async void ViewModel_OnCameraIconClicked(object sender, EventArgs e)
        {
            List<string> actions = new List<string>();

            string showImages = L.T("Show images and set favorite");
            string addNewImage = L.T("Add new image");

            actions.Add(showImages);
            actions.Add(addNewImage);

            // The returned text is compared with the two labels; Cancel or a dismissed sheet
            // matches neither, so nothing happens.
            var selectedAction = await DisplayActionSheet(string.Empty, L.T("Cancel"), null, actions.ToArray());

            if (selectedAction == showImages)
            {
                ViewModel_OnOpenGalleryPageClicked(sender, e);
            }
            else if (selectedAction == addNewImage)
            {
                TakePictureClicked(sender, e);
            }
        }

        /// <summary>
        /// Detaches itself first so the popup view model releases this page. It pops only when a
        /// popup is actually on the stack.
        /// </summary>
        private async void ClosePopupPage(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            (sender as SetFavoriteActivityPopupViewModel).Closed -= ClosePopupPage;

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsyncFixed(animate: false);
            }
        }

        async private void ViewModel_OnOpenGalleryPageClicked(object sender, EventArgs e)
        {
            // With no gallery URLs there is nothing to show, so no page is pushed.
            if (ViewModel == null || ViewModel.GalleryUrls.Count < 1)
            {
                return;
            }

            List<GalleryItem> galleryItems = new List<GalleryItem>();

            foreach (string url in ViewModel.GalleryUrls)
            {
                galleryItems.Add(new GalleryItem(url));
            }

            var button = new ToolbarItem()
            {
                Icon = "Star.png"
            };

            var setFavoriteActivityPopupViewModel = new SetFavoriteActivityPopupViewModel();

            // The Closed handler stays subscribed until ClosePopupPage removes it when the popup
            // closes.
            setFavoriteActivityPopupViewModel.Closed += ClosePopupPage;

            setFavoriteActivityPopupViewModel.ShowCancelButton = false;

            // Declared before the command so the lambda can read CurrentImage. It is assigned
            // further down, before the page is shown and the button can be pressed.
            GalleryPage galleryPage = null;

            button.Command = new ClickCommand(async () =>
            {
                await Navigation.PushPopupAsyncFixed(new ActivityPopupPage(setFavoriteActivityPopupViewModel));

                setFavoriteActivityPopupViewModel.Start();

                string currentImg = galleryPage.CurrentImage;

                // GalleryUrls and PhotoMasterIDs are read as parallel lists: the index of the
                // shown URL selects the photo ID at the same position.
                int imgIndex = ViewModel.GalleryUrls.FindIndex(a => a == currentImg);

                int photoMasterID = ViewModel.PhotoMasterIDs[imgIndex];

                // Any exception from the service is caught, so PhotoUrl keeps its old value while
                // the popup is still completed and the alert still shown.
                try
                {
                    ViewModel.PhotoUrl = await WS.S.SetBuildingPhotoFavoriteAsync(ViewModel.SelectedBuilding.MasterID, photoMasterID);
                }
                catch { }

                setFavoriteActivityPopupViewModel.Completed();

                string updatedText = L.T("Favorite image updated");

                await DisplayAlert(string.Empty, updatedText, L.T("OK"));

            });

            galleryPage = new GalleryPage(ViewModel.PhotoUrl, galleryItems, new List<ToolbarItem>() { button });

            galleryPage.Closed += GalleryPage_Closed;

            await Navigation.PushModalAsyncFixed(galleryPage, animated: true);
        }

        /// <summary>
        /// Pops the gallery modal and forces a layout pass so the page redraws after the modal is
        /// gone.
        /// </summary>
        private void GalleryPage_Closed(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsyncFixed(animated: true);
            ForceLayout();
        }

        /// <summary>
        /// Passed into AddSinglePhotoPage as a Command, so that page can close itself through this
        /// page's navigation.
        /// </summary>
        public void CloseAddSinglePhotoPage()
        {
            this.Navigation.PopModalAsyncFixed(animated: true);
            ForceLayout();
        }

        private async void TakePictureClicked(object sender, EventArgs e)
        {
            // Nothing is pushed without camera permission.
            if (!await PermissionUtil.RequestPermission(Permission.Camera))
            {
                await DisplayAlert(L.T("Camera permission needed"), L.T("Camera permission needed in order to scan QR code."), L.T("OK"));
                return;
            }

            var photoPage = new FMApp.Views.AddSinglePhotoPage(new Command(CloseAddSinglePhotoPage));

            // Assigned null first so the lambda can refer to itself and unsubscribe after the
            // first photo.
            EventHandler<PhotoFile> onFinished = null;

            onFinished = (s1, photo) =>
            {
                // The preview page is pushed from the main thread because navigation has to run on
                // the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    photoPage.Finished -= onFinished;

                    var displayImagePage = new DisplayImagePage(photo.FileBytes);

                    // Each of these three handlers removes itself from the sender when it runs, so
                    // every DisplayImagePage triggers each one at most once.
                    displayImagePage.ImageAccepted += Page_ImageAccepted;
                    displayImagePage.ImageRejected += Page_ImageRejected;
                    displayImagePage.Disappearing += Page_Disappearing;

                    await Navigation.PushModalAsyncFixed(displayImagePage);
                });
            };

            photoPage.Finished += onFinished;

            await Navigation.PushModalAsyncFixed(photoPage);
        }

        /// <summary>
        /// Pops one modal page after the preview page disappears and forces a layout pass.
        /// </summary>
        private void Page_Disappearing(object sender, EventArgs e)
        {
            ((DisplayImagePage)sender).Disappearing -= Page_Disappearing;

            this.Navigation.PopModalAsyncFixed(animated: true);
            ForceLayout();
        }

        /// <summary>
        /// Rejecting the image starts the whole capture flow again, including the permission check.
        /// </summary>
        private void Page_ImageRejected(object sender, EventArgs e)
        {
            ((DisplayImagePage)sender).ImageRejected -= Page_ImageRejected;

            TakePictureClicked(sender, e);
        }

        /// <summary>
        /// The accepted bytes go to the view model, which does the saving.
        /// </summary>
        private void Page_ImageAccepted(object sender, byte[] e)
        {
            ((DisplayImagePage)sender).ImageAccepted -= Page_ImageAccepted;

            ViewModel.SavePicture(e);
        }

        private async void AssetsClicked(object sender, EventArgs e)
        {
            // The building's MasterID is passed both in the filter and through the
            // BuildingMasterID property.
            var assetListPage = new Assets.Views.AssetListPage(new AssetFilter() { BuildingMasterId = ViewModel.SelectedBuilding.MasterID }, Assets.AssetListPageViewModel.AssetPageType.BuildingAssets, L.T("Assets for building"));

            assetListPage.BuildingMasterID = ViewModel.SelectedBuilding.MasterID;

            await Navigation.PushAsyncFixed(assetListPage);
        }

        private async void TicketsClicked(object sender, EventArgs e)
        {
            var filter = new FMApp.Common.Models.Filter() { Building = ViewModel.SelectedBuilding };

            // Folders are looked up in the user's cached folder list by fixed ID. If the user is
            // external or the folder is not cached, the tap does nothing.
            var folder = UserCache.Instance.WorkOrderFolderCache.Folders.FirstOrDefault(f => f.FolderID == 519);

            if (UserCache.Instance.Settings.IsExternal || folder == null)
            {
                return;
            }

            var workOrderListPage = new WorkOrderListPage(folder, filter);

            workOrderListPage.Building = ViewModel.SelectedBuilding;
            await Navigation.PushAsyncFixed(workOrderListPage);
        }

        /// <summary>
        /// Unlike TicketsClicked, First throws when no cached folder has the requested ID. External
        /// users get a different folder ID from internal users.
        /// </summary>
        private async void WorkOrdersClicked(object sender, EventArgs e)
        {
            var filter = new Common.Models.Filter() { Building = ViewModel.SelectedBuilding };
            WorkOrderFolder folder;

            if (UserCache.Instance.Settings.IsExternal)
                folder = UserCache.Instance.WorkOrderFolderCache.Folders.First(f => f.FolderID == 512);
            else
                folder = UserCache.Instance.WorkOrderFolderCache.Folders.First(f => f.FolderID == 535);

            var workOrderListPage = new WorkOrderListPage(folder, filter);

            workOrderListPage.Building = ViewModel.SelectedBuilding;
            await Navigation.PushAsyncFixed(workOrderListPage);
        }

        /// <summary>
        /// Same as WorkOrdersClicked, except that internal users get a different folder ID.
        /// </summary>
        private async void OverdueClicked(object sender, EventArgs e)
        {
            var filter = new Common.Models.Filter() { Building = ViewModel.SelectedBuilding };
            WorkOrderFolder folder;

            if (UserCache.Instance.Settings.IsExternal)
                folder = UserCache.Instance.WorkOrderFolderCache.Folders.First(f => f.FolderID == 512);
            else
                folder = UserCache.Instance.WorkOrderFolderCache.Folders.First(f => f.FolderID == 536);

            var workOrderListPage = new WorkOrderListPage(folder, filter);

            workOrderListPage.Building = ViewModel.SelectedBuilding;

            await Navigation.PushAsyncFixed(workOrderListPage);
        }

        /// <summary>
        /// Down and Up give press feedback: the row turns green while pressed and goes back to
        /// white when released.
        /// </summary>
        void StackLayout_OnDown(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = CalbedexUtil.CalbedexGreenColor;
        }

        void StackLayout_OnUp(object sender, MR.Gestures.DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = Color.White;
        }

        private async void EditBuildingClicked(object sender, EventArgs e)
        {
            // The second argument is passed as an empty string.
            var buildingSummaryPage = new Buildings.Views.BuildingReportPage(ViewModel.SelectedBuilding.MasterID, "");
            await Navigation.PushAsyncFixed(buildingSummaryPage);
        }

        private async void ContactsClicked(object sender, EventArgs e)
        {
            var buildingContact = new BuildingContactPage(ViewModel.SelectedBuilding, ViewModel.ContactPersons, ViewModel.Suppliers);
            await Navigation.PushAsyncFixed(buildingContact);
        }

        /// <summary>
        /// Only FloorInfo items are handled. A floor with no positive drawing ID is ignored without
        /// any message.
        /// </summary>
        private async void OnDrawingSelected(object sender, Xamarin.Forms.ItemTappedEventArgs itemTappedEventArgs)
        {
            if (itemTappedEventArgs != null && itemTappedEventArgs.Item is FloorInfo)
            {
                tappedFloorInfo = itemTappedEventArgs.Item as FloorInfo;

                if (!tappedFloorInfo.DrawingMasterIds.Any(s => s > 0))
                {
                    return;
                }

                // The floor's default drawing is used when it is positive and in the floor's list;
                // otherwise the first listed ID is used. For example, with IDs [7, 12], a default
                // of 12 picks 12, and a default of 0 picks 7.
                int drawingMasterID = tappedFloorInfo.DefaultDrawingMasterID > 0 && tappedFloorInfo.DrawingMasterIds.Contains(tappedFloorInfo.DefaultDrawingMasterID) ? tappedFloorInfo.DefaultDrawingMasterID : tappedFloorInfo.DrawingMasterIds.FirstOrDefault();

                // DrawingInfos works as a cache: a drawing fetched below is added to it, so a
                // later tap on the same drawing skips the service call.
                var drawing = ViewModel.DrawingInfos.FirstOrDefault(d => d.DrawingMasterID == drawingMasterID);

                if (drawing == null)
                {
                    // A loading popup covers the fetch. On any failure the popup is removed if it
                    // is still open, and the user is told the drawing is unavailable.
                    try
                    {
                        var genericLoadingActivityPopupViewModel = new GenericLoadingActivityPopupViewModel();
                        await Navigation.PushPopupAsyncFixed(new ActivityPopupPage(genericLoadingActivityPopupViewModel));

                        drawing = await WS.S.GetDrawingInfoAsync(drawingMasterID);
                        ViewModel.DrawingInfos.Add(drawing);

                        await Navigation.PopPopupAsyncFixed();
                    }
                    catch (Exception)
                    {
                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await Navigation.PopPopupAsyncFixed();
                        }

                        await DisplayAlert(L.T("Drawing material is not available"), "", L.T("OK"));
                        return;
                    }
                }

                // Only drawings in Uploaded status open DrawingPage; other statuses show the same
                // unavailable message.
                if (drawing.Status == DrawingStatusEnum.Uploaded)
                {
                    var tappedDrawingInfo = BimSelection.From(ViewModel.SelectedBuilding, tappedFloorInfo, drawing);

                    var drawingPage = new DrawingPage(tappedDrawingInfo);

                    await Navigation.PushAsyncFixed(drawingPage);
                }
                else
                {
                    await DisplayAlert(L.T("Drawing material is not available"), "", L.T("OK"));
                }

                // Clears the selection so the row loses its highlight; an early return above
                // leaves it selected.
                if (DrawingsList != null)
                {
                    DrawingsList.SelectedItem = null;
                }
            }
        }

        async void OnDocumentItemSelected(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Builds a folder that carries only the document's Name and opens it as a
            // BuildingDocuments folder titled with DisplayName.
            var document = e.Item as BuildingDocumentInfo;

            var folder = new APP_FileStoreFolder()
            {
                Name = document.Name
            };
            await Navigation.PushAsyncFixed(new FM.ModuleFileStore.Views.FolderPage(APP_FileStoreFolderTypeEnum.BuildingDocuments, folder, document.DisplayName));

            if (DocumentsList != null)
            {
                DocumentsList.SelectedItem = null;
            }
        }
    }
}
