/*
 * Backs a building detail page: it holds the selected building, its dashboard counts, contact
 * lists, floor drawings, documents and photo URLs, and it exposes commands that the page binds to.
 * Most of these commands only raise a matching event, so navigation and dialogs are left to
 * whoever subscribes. The constructor stores the building, wires the commands and then starts
 * RefreshDashboard without awaiting it. RefreshDashboard fetches page info and documents from the
 * web service when internet is reported and writes the results into the bindable properties.
 * Pull-to-refresh and a successful SavePicture both run that same load again.
 */
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Views
{
    public class BuildingPageViewModel : ViewModelBase
    {
        public ICommand TakePictureCommand
        {
            get => takePictureCommand;
            private set
            {
                // Reference equality gates every notification, so assigning the same command
                // instance raises nothing, while any new instance always does; the other setters
                // below follow the same pattern.
                if (Equals(takePictureCommand, value)) return;
                takePictureCommand = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Raised by TakePictureCommand with this view model as sender and null args; the page
        /// decides how the picture is taken.
        /// </summary>
        public event EventHandler OnTakePictureClicked;

        public ICommand OpenGalleryPageCommand
        {
            get => openGalleryPageCommand;
            private set
            {
                if (Equals(openGalleryPageCommand, value)) return;
                openGalleryPageCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnOpenGalleryPageClicked;

        public ICommand CancelCommand
        {
            get => cancelCommand;
            private set
            {
                if (Equals(cancelCommand, value)) return;
                cancelCommand = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This is a public delegate field, not an event, so assigning it with = replaces any
        /// handler already attached.
        /// </summary>
        public EventHandler OnCancelPressed;

        public ICommand ContactClickedCommand
        {
            get => contactClickedCommand;
            set
            {
                if (Equals(contactClickedCommand, value)) return;
                contactClickedCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnContactsClicked;

        /// <summary>
        /// Read from the user cache on every access and never announced through PropertyChanged, so
        /// a binding only sees the value at the moment it reads it.
        /// </summary>
        public bool HasPMAccess => UserCache.Instance.Settings.HasPreventiveMaintenanceAccess;
        /// <summary>
        /// True only when preventive maintenance access is missing and the app runs on iOS.
        /// </summary>
        public bool HasNotPMAccessAndIsIOS => !HasPMAccess && Device.RuntimePlatform == Device.iOS;

        public ICommand OnWorkOrderTeamInboxCommand
        {
            get => onWorkOrderTeamInboxCommand;
            set
            {
                if (Equals(onWorkOrderTeamInboxCommand, value)) return;
                onWorkOrderTeamInboxCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnWorkOrderTeamInboxClicked;

        public ICommand OnTicketTeamInboxCommand
        {
            get => onTicketTeamInboxCommand;
            set
            {
                if (Equals(onTicketTeamInboxCommand, value)) return;
                onTicketTeamInboxCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnTicketTeamInboxClicked;

        public ICommand OnOverdueCommand
        {
            get => onOverdueCommand;
            set
            {
                if (Equals(onOverdueCommand, value)) return;
                onOverdueCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnOverdueClicked;

        public ICommand OnAssetCommand
        {
            get => onAssetCommand;
            set
            {
                if (Equals(onAssetCommand, value)) return;
                onAssetCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnAssetClicked;

        public ICommand OnEditBuildingCommand
        {
            get => onEditBuildingCommand;
            set
            {
                if (Equals(onEditBuildingCommand, value)) return;
                onEditBuildingCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnEditBuildingClicked;

        public ICommand OnCameraIconCommand
        {
            get => onCameraIconCommand;
            set
            {
                if (Equals(onCameraIconCommand, value)) return;
                onCameraIconCommand = value;
                OnPropertyChanged();
            }
        }
        public event EventHandler OnCameraIconClicked;


        public Building SelectedBuilding
        {
            get => selectedBuilding;
            set
            {
                if (Equals(selectedBuilding, value)) return;
                selectedBuilding = value;
                // Address and EstateAndLocation are computed from the building, so they are
                // announced here, because they have no setters of their own.
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(EstateAndLocation));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Both computed properties dereference the building directly, so SelectedBuilding must be
        /// non-null whenever they are read.
        /// </summary>
        public string Address => selectedBuilding.Address;        
        /// <summary>
        /// For example, EstateName "North" and LocationName "Park" give "North (Park)".
        /// </summary>
        public string EstateAndLocation => selectedBuilding.EstateName + " (" + selectedBuilding.LocationName + ")";

        public List<ExtendedMobileContactPerson> Suppliers
        {
            get => suppliers;
            set
            {
                // Lists are compared by reference, so a freshly built list always notifies, even
                // when its contents match the old one.
                if (Equals(suppliers, value)) return;
                suppliers = value;
                OnPropertyChanged(nameof(Suppliers));
            }
        }

        public List<ExtendedMobileContactPerson> ContactPersons
        {
            get => contactPersons;
            set
            {
                if (Equals(contactPersons, value)) return;
                contactPersons = value;
                OnPropertyChanged(nameof(ContactPersons));
            }
        }

        /// <summary>
        /// A null or empty PhotoUrl yields the bundled placeholder file, converted implicitly from
        /// string; otherwise it yields a Uri image source, and new Uri throws if PhotoUrl is not an
        /// absolute URI.
        /// </summary>
        public ImageSource ImageURL
        {
            get
            {
                // PictureSelected is set as a side effect of reading this getter, so it only
                // changes when something, typically the binding, reads ImageURL.
                if (string.IsNullOrEmpty(PhotoUrl)) { PictureSelected = false; return "building_placeholder.png"; }
                PictureSelected = true;
                return new Uri(PhotoUrl);
            }
        }

        /// <summary>
        /// Counts are kept as strings so that RefreshDashboard can show "-" while loading; they
        /// start at "0".
        /// </summary>
        private string amountOfWorkOrders = "0";
        private string amountOfTickets = "0";
        private string amountOfOverdue = "0";
        private string amountOfAssets = "0";

        public string AmountOfWorkOrders
        {
            get => amountOfWorkOrders;
            set
            {
                if (string.Equals(amountOfWorkOrders, value, StringComparison.Ordinal)) return;
                amountOfWorkOrders = value;
                OnPropertyChanged(nameof(AmountOfWorkOrders));
            }
        }

        public string AmountOfTickets
        {
            get => amountOfTickets;
            set
            {
                if (string.Equals(amountOfTickets, value, StringComparison.Ordinal)) return;
                amountOfTickets = value;
                OnPropertyChanged(nameof(AmountOfTickets));
            }
        }


        public string AmountOfOverdue
        {
            get => amountOfOverdue;
            set
            {
                if (string.Equals(amountOfOverdue, value, StringComparison.Ordinal)) return;
                amountOfOverdue = value;
                OnPropertyChanged(nameof(AmountOfOverdue));
            }
        }

        public string AmountOfAssets
        {
            get => amountOfAssets;
            set
            {
                if (string.Equals(amountOfAssets, value, StringComparison.Ordinal)) return;
                amountOfAssets = value;
                OnPropertyChanged(nameof(AmountOfAssets));
            }
        }

        private bool containsDrawings = false;

        public bool ContainsDrawings
        {
            get => containsDrawings;
            set
            {
                if (containsDrawings == value) return;
                containsDrawings = value;
                OnPropertyChanged(nameof(ContainsDrawings));
            }
        }

        private bool containsDocuments = false;

        public bool ContainsDocuments
        {
            get => containsDocuments;
            set
            {
                if (containsDocuments == value) return;
                containsDocuments = value;
                OnPropertyChanged(nameof(ContainsDocuments));
            }
        }

        private string photoUrl = "";
        public string PhotoUrl
        {
            get { return photoUrl; }
            // ImageURL is announced before PhotoUrl so the image binding re-reads it and
            // recomputes PictureSelected.
            set { if (string.Equals(photoUrl, value, StringComparison.Ordinal)) return; photoUrl = value; OnPropertyChanged(nameof(ImageURL)); OnPropertyChanged(nameof(PhotoUrl)); }
        }

        private List<string> galleryUrls = new List<string>();

        public List<string> GalleryUrls
        {
            get => galleryUrls;
            // Only RefreshDashboard assigns this, replacing it with the service's list.
            private set
            {
                if (Equals(galleryUrls, value)) return;
                galleryUrls = value;
                OnPropertyChanged();
            }
        }

        private List<int> photoMasterIDs = new List<int>();
        public List<int> PhotoMasterIDs
        {
            get => photoMasterIDs;
            private set
            {
                if (Equals(photoMasterIDs, value)) return;
                photoMasterIDs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised at the end of every RefreshDashboard, after the main-thread update has been
        /// queued, so handlers may run before the new counts have been applied.
        /// </summary>
        public event EventHandler PageLoaded;

        /// <summary>
        /// Raised twice per load when not pulling: once after the "-" placeholders and once after
        /// the real counts.
        /// </summary>
        public event EventHandler GridButtonsRefreshed;

        public ObservableCollection<FloorItem> DrawingItems
        {
            get => _DrawingItems;
            set
            {
                if (Equals(_DrawingItems, value)) return;
                _DrawingItems = value;
                OnPropertyChanged();
                // The flag follows the collection's size at assignment time; assigning null
                // throws, and later Add or Remove calls do not update it.
                ContainsDrawings = value.Count > 0;
            }
        }

        public ObservableCollection<BuildingDocumentInfo> DocumentItems
        {
            get => _DocumentItems;
            set
            {
                if (Equals(_DocumentItems, value)) return;
                _DocumentItems = value;
                OnPropertyChanged();
                ContainsDocuments = value.Count > 0;
            }
        }

        public List<DrawingInfo> DrawingInfos
        {
            get => drawingInfos;
            set
            {
                if (Equals(drawingInfos, value)) return;
                drawingInfos = value;
                OnPropertyChanged();
            }
        }

        public BuildingPageViewModel(Building building)
        {
            // The building must be non-null, because PageTitle and the document filters read from
            // it.
            SelectedBuilding = building;

            DrawingItems = new ObservableCollection<FloorItem>();

            ContactClickedCommand = new ClickCommand(() => OnContactsClicked?.Invoke(this, null));

            OnEditBuildingCommand = new ClickCommand(() => OnEditBuildingClicked?.Invoke(this, null));
            OnWorkOrderTeamInboxCommand = new ClickCommand(() => OnWorkOrderTeamInboxClicked?.Invoke(this, null));
            OnTicketTeamInboxCommand = new ClickCommand(() => OnTicketTeamInboxClicked?.Invoke(this, null));
            OnOverdueCommand = new ClickCommand(() => OnOverdueClicked?.Invoke(this, null));
            OnAssetCommand = new ClickCommand(() => OnAssetClicked?.Invoke(this, null));

            RefreshCommand = new Command(() => Update());
            // Passes pulling as true, so the current counts stay visible instead of switching to
            // placeholders.
            PullToRefreshCommand = new Command(PullToRefresh);

            TakePictureCommand = new Command(() => OnTakePictureClicked?.Invoke(this, null));
            OpenGalleryPageCommand = new Command(() => OnOpenGalleryPageClicked?.Invoke(this, null));

            OnCameraIconCommand = new Command(() => OnCameraIconClicked?.Invoke(this, null));

            PageTitle = SelectedBuilding.NameAndAlternativeName;

            // Because RefreshDashboard is async void, the constructor returns before any data
            // arrives; subscribe to PageLoaded or GridButtonsRefreshed to react to it.
            RefreshDashboard(false);
        }


        private bool _PictureSelected;
        public bool PictureSelected
        {
            get => _PictureSelected;
            set
            {
                if (_PictureSelected == value) return;
                _PictureSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uploads the raw bytes as the building's photo. On any exception it shows an alert and
        /// returns without reloading; on success it reloads the dashboard so the new favourite
        /// photo URL and gallery lists come from the service. Being async void, callers cannot
        /// await it or catch its errors.
        /// </summary>
        public async void SavePicture(byte[] image)
        {
            try
            {
                await WS.S.UpdateBuildingPhotoAsync(SelectedBuilding.MasterID,
                                                    new MobilePhoto
                                                    {
                                                        Data = image
                                                    });
            }
            catch
            {
                await Application.Current.MainPage.DisplayAlert(L.T("Error"), L.T("The picture could not be saved."), L.T("OK"));
                return;
            }

            RefreshDashboard();
            // Set before the reload started above has finished, so the page can treat a picture as
            // present right away.
            PictureSelected = true;
        }

        async void RefreshDashboard(bool pulling = false)
        {
            // The flag stays true across both network calls; their failures are caught, so it is
            // reset at the end.
            IsPullingToRefresh = true;

            // show placeholders until the counts have been loaded
            if (!pulling)
            {
                // Placeholders are marshalled to the main thread; a pull refresh skips them so
                // existing numbers stay on screen.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AmountOfAssets = "-";
                    AmountOfWorkOrders = "-";
                    AmountOfOverdue = "-";
                    AmountOfTickets = "-";
                    GridButtonsRefreshed?.Invoke(this, EventArgs.Empty);
                });
            }

            List<FloorInfo> drawings = null;
            BuildingPageInfo buildingInfo = null;

            // SelectedBuilding?.MasterID is null when the building is null, and the is int pattern
            // rejects null, so no request is made in that case.
            if (DependencyService.Get<IAppUtils>().IsInternetAvailable()
                && SelectedBuilding?.MasterID is int buildingMasterId)
                try
                {
                    // Any exception is swallowed, leaving buildingInfo and drawings null; the
                    // main-thread block below then changes nothing.
                    buildingInfo = await WS.S.GetBuildingPageInfoAsync(SelectedBuilding.MasterID);
                    drawings = buildingInfo?.Floors;
                }
                catch
                {
                }

            // Building the filters also stores them in the file cache, even when offline, so the
            // cache always holds the current building's filters.
            var filters = this.GetDocumentFilters();
            var docs = new List<BuildingDocumentInfo>();
            if (DependencyService.Get<IAppUtils>().IsInternetAvailable() && filters != null)
                try
                {
                    // A failed call leaves docs as the empty list, so DocumentItems becomes empty
                    // and ContainsDocuments false.
                    docs = await WS.S.GetBuildingDocumentsAsync(filters, AttributeNameEnum.LastModified);
                }
                catch
                {
                }


            // Floors are ordered by descending FloorNumber, so floors 0, 2 and 1 appear as 2, 1,
            // 0; null drawings yield an empty list instead of throwing.
            var localDrawingInfo = (
                drawings?.Select(x => FloorItem.From(x, false, false)).OrderByDescending(x => x.FloorNumber)
                ?? Enumerable.Empty<FloorItem>()
            ).ToList();

            // New collections are created every time, so both setters always notify and recompute
            // ContainsDrawings and ContainsDocuments.
            DrawingItems = new ObservableCollection<FloorItem>(localDrawingInfo);
            DocumentItems = new ObservableCollection<BuildingDocumentInfo>(docs);

            Device.BeginInvokeOnMainThread(() =>
            {
                // Without fetched info, contacts, photos and counts stay as they were, which is
                // "-" after a non-pulling load.
                if (buildingInfo == null) return;

                // Contacts are resolved from the local contact cache using the IDs the service
                // returned, not fetched separately.
                ContactPersons = UserCache.Instance.ContactPersonCache.GetContactPersonsForBuilding(buildingInfo.RelatedContactPersonMasterIDs);
                Suppliers = UserCache.Instance.ContactPersonCache.GetSupplierContactPersonsForBuilding(buildingInfo.RelatedSuppliersContactPersonMasterIDs);
                AmountOfAssets = buildingInfo.RelatedAssets.ToString() ?? "";
                AmountOfWorkOrders = buildingInfo.RelatedWorkOrders.ToString() ?? "";
                AmountOfOverdue = buildingInfo.RelatedOverdueWorkOrders.ToString() ?? "";
                AmountOfTickets = buildingInfo.RelatedNewTickets.ToString() ?? "";
                GalleryUrls = buildingInfo.PhotoUrls; //images urls for gallery
                PhotoMasterIDs = buildingInfo.PhotoMasterIDs;
                // A null favourite URL switches ImageURL back to the placeholder and sets
                // PictureSelected false when it is next read.
                PhotoUrl = buildingInfo?.FavoritePhotoUrl; //favourite image url

                GridButtonsRefreshed?.Invoke(this, EventArgs.Empty); // if the page is already loaded update the amounts to correct number
            });
            PageLoaded?.Invoke(this, EventArgs.Empty);

            IsPullingToRefresh = false;
        }

        /// <summary>
        /// Builds two filters that match documents by the building's location name and by its
        /// MasterID as reference ID. It writes the same list into FileCache.DocumentFilters, so
        /// other code reading that cache sees this building's filters. It requires a non-null
        /// SelectedBuilding.
        /// </summary>
        private List<RPC_DocumentFilter> GetDocumentFilters()
        {
            var filters = new List<RPC_DocumentFilter>();

            var filter0 = new RPC_DocumentFilter()
            {
                Attribute = AttributeNameEnum.Location,
                Value = this.SelectedBuilding.LocationName
            };

            var filter1 = new RPC_DocumentFilter()
            {
                Attribute = AttributeNameEnum.ReferenceID,
                IntegerValue = this.SelectedBuilding.MasterID
            };

            filters.Add(filter0);
            filters.Add(filter1);

            UserCache.Instance.FileCache.DocumentFilters = filters;

            return filters;
        }

        private void PullToRefresh()
        {
            this.RefreshDashboard(true);
        }

        void Update()
        {
        }

        private List<DrawingInfo> drawingInfos = new List<DrawingInfo>();
        private ObservableCollection<FloorItem> _DrawingItems;
        private ObservableCollection<BuildingDocumentInfo> _DocumentItems;
        private ICommand takePictureCommand;
        private ICommand openGalleryPageCommand;
        private ICommand cancelCommand;
        private ICommand contactClickedCommand;
        private ICommand onWorkOrderTeamInboxCommand;
        private ICommand onTicketTeamInboxCommand;
        private ICommand onOverdueCommand;
        private ICommand onAssetCommand;
        private ICommand onEditBuildingCommand;
        private ICommand onCameraIconCommand;
        private Building selectedBuilding;
        private List<ExtendedMobileContactPerson> suppliers;
        private List<ExtendedMobileContactPerson> contactPersons;


    }
}
