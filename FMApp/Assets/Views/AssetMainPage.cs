/*
 * Runs the asset start page: a form list with an asset-folder section and an outbox entry, a
 * building, room and discipline filter, QR scanning and adding new assets. The view model holds
 * the filter and the data. Each selection page pushed from here writes its result back through
 * UpdatePlacement or DisciplineFilter and is then popped. Folder lists arrive through the
 * FoldersReady event and replace the folder section, while the same outbox section object is
 * passed back each time. After a new asset is sent, the page listens to the asset outbox and
 * refreshes once the send succeeds or reports no internet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Geometry2D;
using Common.Controls.FAB;
using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Service;
using FMApp.Assets.ViewModels;
using MR.Gestures;
using Xamarin.Forms;
using FMApp.Common.Views;
using Common.Utilities;
using Common.Views;
using Common.Models;
using Common.Caching.Synchronization;
using FM.Common.Controls;
using Common;

namespace FMApp.Assets.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AssetMainPage : Xamarin.Forms.ContentPage
	{
        /// <summary>
        /// Created in the constructor and also set as the BindingContext, so bindings and
        /// code-behind share one instance.
        /// </summary>
        AssetMainViewModel ViewModel;

        /// <summary>
        /// Set when the building picker is pushed, so that OnAppearing does not push a second
        /// picker while no building filter exists yet. It is cleared once a building filter is
        /// present.
        /// </summary>
        bool selectBuildingOpened;

        Dictionary<string, NavigateFormEntry> WorkOrderFolderToFormEntry = new Dictionary<string, NavigateFormEntry>();

        /// <summary>
        /// Kept as a field so ViewModel_FoldersReady can pass this same outbox section back next to
        /// each rebuilt folder section.
        /// </summary>
        FormSection outBoxSection;

        /// <summary>
        /// True only until the first OnAppearing, which then skips the refresh because the
        /// constructor has just called Initialize.
        /// </summary>
        bool justCreated = true;

        public AssetMainPage ()
		{
			InitializeComponent ();
            
            ViewModel = new AssetMainViewModel();
            BindingContext = ViewModel;

            InitializeFormView();

            // The handlers are attached before ViewModel.Initialize() runs, so any event it raises
            // already has a listener.
            ViewModel.NewAsset += NewAsset_Clicked;
            ViewModel.FoldersReady += ViewModel_FoldersReady;
            ViewModel.QrCodeClicked += ViewModel_QrCodeClicked;
            ViewModel.Initialize();
            // External users get no floating action button.
            FolderView.HasFab = !UserCache.Instance.Settings.IsExternal;
            if(!UserCache.Instance.Settings.ShowQrButton)
                ToolbarItems.Remove(QrButton);
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));

            // The command actions call page methods because the pickers are pages pushed on this
            // page's Navigation.
            ViewModel.SelectBuildingCommand = new Command(() =>
            {
                SelectFilterBuilding();
            });
            ViewModel.SelectRoomCommand = new Command(() => {

                SelectFilterRoom(this, null);
            });
            ViewModel.SelectDisciplinesCommand = new Command(() => {

                SelectFilterDiscipline(this, null);
            });

            // Restores the last used placement, where 0 means no room. For example, building 12
            // with no saved room gives UpdatePlacement(12, 0).
            if(UserConfig.Instance.LastUsedBuildingMasterID > 0)
            {
                if(UserConfig.Instance.LastUsedRoomMasterID > 0)
                {
                    ViewModel.UpdatePlacement(UserConfig.Instance.LastUsedBuildingMasterID, UserConfig.Instance.LastUsedRoomMasterID);
                }
                else
                {
                    ViewModel.UpdatePlacement(UserConfig.Instance.LastUsedBuildingMasterID, 0);
                }
            }
        }

        /// <summary>
        /// Press feedback: the tapped row turns green on touch down and back to white on touch up.
        /// </summary>
        void StackLayout_OnDown(object sender, DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = CalbedexUtil.CalbedexGreenColor;
        }

        void StackLayout_OnUp(object sender, DownUpEventArgs e)
        {
            (sender as MR.Gestures.StackLayout).BackgroundColor = Color.White;
        }
        private async void ViewModel_QrCodeClicked(object sender, EventArgs e)
        {
            // Camera permission is requested before the scanner opens. If it is refused, an alert
            // offers to open the system settings instead.
            if (await DependencyService.Get<global::Common.DependencyServices.ICheckPermissionService>().RequestPermission(global::Common.DependencyServices.Permission.Camera))
            {
                // The page is pushed non-modally, so Info_QrScanned closes it with PopAsyncFixed.
                var page = new ScanQRPage(QRObject.Parse, new ScanQRPageOptions { InfoText = L.T("Scan a valid QR-code"), IsModal = false });
                page.QRScanned += Info_QrScanned;
                await Navigation.PushAsyncFixed(page);
            }
            else
            {
                string text = L.T("Allow the app to access your Camera in order to take photos. Change permission in Settings and try again.");

                if (await DisplayAlert(L.T("Access denied"), text, L.T("Open Settings"), L.T("Cancel")))
                    global::Common.DependencyServices.PermissionUtil.OpenPermissionSettings();
            }
        }

        void Info_QrScanned(object sender, object qrResult)
        {
            // A result that is not a QRObject shows an alert and returns, leaving the scanner open
            // for another try.
            var qrObject = qrResult as QRObject;
            if (qrObject == null)
            {
                DisplayAlert(L.T("Invalid QR-code"), L.T("You have scanned a QR-code which could not be read. Please scan a valid Calbedex QR-code"), L.T("OK"));
                return;
            }
            // IDs are compared case-insensitively. A mismatch is accepted only when both the
            // user's ID and the code's ID belong to the same one of two fixed ID pairs, also
            // compared in lower case.
            if (!UserData.CustomerID.Equals(qrObject.CustomerId, StringComparison.OrdinalIgnoreCase))
            {
                bool isSwitchConsultant = (UserData.CustomerID.ToLower() == "galmeria" || UserData.CustomerID.ToLower() == "ralderel") && (qrObject.CustomerId.ToLower() == "galmeria" || qrObject.CustomerId.ToLower() == "ralderel");
                bool isEMIConsultant = (UserData.CustomerID.ToLower() == "7c8d1" || UserData.CustomerID.ToLower() == "pol") && (qrObject.CustomerId.ToLower() == "7c8d1" || qrObject.CustomerId.ToLower() == "pol");
                if (!isSwitchConsultant && !isEMIConsultant)
                {
                    global::Common.DependencyServices.AppUtils.DisplayAlert(L.UT("Your customer ID does not match the customer ID of the QR code."));
                    return;
                }
            }

            // Unsubscribing stops a later scan on the same page from reaching this handler again.
            var scanPage = sender as ScanQRPage;
            if (scanPage != null)
                (sender as ScanQRPage).QRScanned -= Info_QrScanned;

            // The scanner is popped first, and the result page is pushed afterwards on the main
            // thread.
            Navigation.PopAsyncFixed();

            // Building-part codes open the asset report for that master ID and label. Every other
            // object type goes to QrResultPage.
            if(qrObject.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var page = new AssetReportPage(qrObject.MasterID, qrObject.AssetLabel);
                    await Navigation.PushAsyncFixed(page);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var page = new QrResultPage(qrObject.ToHelpdeskObjectInfo());
                    await Navigation.PushAsyncFixed(page);
                });
            }
        }

        void InitializeFormView()
        {
            // The outbox entry is bound to the view model's OutboxNumber property, so its count
            // follows that property.
            outBoxSection = new FormSection
            {
                Title = "",
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, "OutboxNumber") {
                        Label = Language.Translate("Outbox"),
                        Clicked = () => Navigation.PushAsyncFixed(new AssetOutboxPage())
                    }
                }
            };

            // Starts with an empty folder section. It uses the same UID that
            // ViewModel_FoldersReady gives the rebuilt section.
            var sections = new List<FormSection>
            {
                new FormSection()
                {
                    Title = L.T("Assets"),
                         UID = "AssetFolderSection"
                },
                outBoxSection
            };

            FolderView.Items = sections;
        }

        void SelectFilterBuilding(object sender = null, TapEventArgs tapEventArgs = null)
        {
            // The picker starts on the current building, or 0 when Filter is null.
            var page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.OnSite, LocationContext.Asset),
                ViewModel.Filter?.BuildingMasterId ?? 0,
                null,
                false, false);
            page.SelectionFinishedHandler += Page_BuildingSelected;
            selectBuildingOpened = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsyncFixed(page);
            });
        }

        void Page_BuildingSelected(object sender, SelectedLocation selectedLocation)
        {
            // Choosing a building resets the room part of the placement to 0.
            ViewModel.UpdatePlacement(selectedLocation.SelectedBuilding.MasterID, 0);

            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsyncFixed();
            });
        }

        void SelectFilterRoom(object sender, TapEventArgs tapEventArgs)
        {
            // The room picker starts from the current building and room of the filter.
            var page = new SelectRoomPage(ViewModel.Filter.BuildingMasterId, ViewModel.Filter.RoomMasterId, null);
            page.RoomSelected += Room_Selected;

            Navigation.PushAsyncFixed(page);
        }

        void Room_Selected(object sender, RoomMobile r)
        {
            var p = (SelectRoomPage)sender;
            p.RoomSelected -= Room_Selected;

            // A null room gives 0 as its master ID.
            ViewModel.UpdatePlacement(0, r?.MasterID ?? 0);

            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsyncFixed();
            });
        }

        void SelectFilterDiscipline(object sender, TapEventArgs tapEventArgs)
        {
            // The picker starts from the current discipline IDs. Its result replaces the whole
            // list.
            var page = new SelectDisciplinesPage(ViewModel.DisciplineFilter);
            page.ItemsSelected += Page_ItemsSelected;

            Navigation.PushAsyncFixed(page);
        }

        void Page_ItemsSelected(object sender, List<int> disciplineMasterIDs)
        {
            ((SelectDisciplinesPage)sender).ItemsSelected -= Page_ItemsSelected;

            ViewModel.DisciplineFilter = disciplineMasterIDs;

            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsyncFixed();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Every appearance after the first, for example when returning from a pushed page,
            // reloads through Update(true, true).
            if (!justCreated)
            {
                ViewModel.Update(true, true);

            }
            justCreated = false;

            // With no building filter, the last used building is restored if one exists. Otherwise
            // the building picker is opened, but only once while it is pending.
            if (ViewModel.FilterBuildingMasterId <= 0)
            {
                if (UserConfig.Instance.LastUsedBuildingMasterID > 0)
                {
                    ViewModel.UpdatePlacement(UserConfig.Instance.LastUsedBuildingMasterID, 0);
                }
                else 
                {
                    if (!selectBuildingOpened)
                        SelectFilterBuilding();
                }
            }
            else
            {
                selectBuildingOpened = false;
            }
        }

        void ViewModel_FoldersReady(object sender, List<AssetFolder> folders)
        {
            // The event may be raised off the UI thread, so the section is built and applied on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                var s = new FormSection() { Title = L.T("Assets"), UID = "AssetFolderSection" };
                if (folders.Count == 0)
                {
                    // An empty result shows a single placeholder entry whose UID is tied to the
                    // current filter.
                    s.Children.Add(new NavigateFormEntry(L.T("<No assets>"), "") { UID = ViewModel.FilterUID + "NoAssets" });
                }
                // Folders are shown sorted by classification code.
                folders = folders.OrderBy(f => f.ClassificationCode).ToList();

                foreach (var folder in folders)
                {
                    var nav = new NavigateFormEntry(folder.ClassificationCode + " - " + folder.Name, folder.Count);
                    nav.Clicked = () => { FolderSelected(folder); };
                    // The UID joins FilterUID, the classification ID and the name. For example,
                    // "F", 7 and "Pumps" give "F_7_Pumps".
                    nav.UID = ViewModel.FilterUID + "_" + folder.ClassificationMasterId.ToString() + "_" + folder.Name;
                    s.Children.Add(nav);
                }

                FolderView.UpdateItems(new List<FormSection>() { s, outBoxSection });
            });
        }

        void FolderSelected(AssetFolder folder)
        {
            // The list page gets a filter narrowed to this folder and a title of code, a space and
            // the name, not the " - " used in the folder list.
            Navigation.PushAsyncFixed(new AssetListPage(ViewModel.CreateFilterForFolder(folder), folder.ClassificationMasterId, folder.ClassificationCode + " " + folder.Name), true);
        }

        async void NewAsset_Clicked(object sender, EventArgs e)
        {
            // The add page is shown modally inside its own navigation page.
            var p = new AddAssetPage(ViewModel.GetNewAsset(), true);
            p.AddAssetSent += AssetAdded;
            await Navigation.PushModalAsyncFixed(new global::Common.Controls.ExtendedNavigationPage(p));
        }

        void AssetAdded(object sender, EventArgs eventArgs)
        {
            // The outbox is only listened to after an asset was sent. Each handler removes itself
            // on its first call.
            Outbox<AssetAction>.Instance.Sent += RefreshViewRemote;
            Outbox<AssetAction>.Instance.NoInternet += RefreshViewLocal;

            // Shows the refresh indicator while the outbox result is awaited.
            ViewModel.IsPullingToRefresh = true;
        }
        
        void RefreshViewRemote(object sender, AssetAction e)
        {
            Outbox<AssetAction>.Instance.Sent -= RefreshViewRemote;
            // A successful send reloads through Update(false, true).
            ViewModel.Update(false, true);
        }

        void RefreshViewLocal(object sender, EventArgs e)
        {
            Outbox<AssetAction>.Instance.NoInternet -= RefreshViewLocal;
            // With no internet, the page reloads through Update(true, true) instead.
            ViewModel.Update(true, true);
        }
	}
}
