/*
 * Drives a modal form for creating or editing an asset by building form sections bound to
 * AddAssetViewModel. The view model's events are wired to page handlers: send, missing fields,
 * classification change and delete. SetupUI loads the classification settings and then fills the
 * form with a base section and a placement section. It then adds or removes the product, warranty,
 * layer and meter sections, and reruns that step whenever the classification changes. Picker pages
 * are pushed on tap, and their selection handlers write into the view model and pop back. Each
 * section is replaced by matching its UID in a copied list that is then passed to
 * EditView.UpdateItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.Common.Views;
using FM.Common.ViewModels;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Utilities;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using System.Threading.Tasks;
using Common.Extensions;
using Common.Views;
using Common.Models;
using Common.ViewModels;
using Common.Controls;
using FM.Common.Controls;
using FMApp.Assets.ViewModels;
using FMApp.Products.Views;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAssetPage : ContentPage
    {
        AddAssetViewModel ViewModel;

        public event EventHandler DeleteCompleted;

        public event EventHandler AddAssetSent;

        /// <summary>
        /// UID used to find and replace the placement section whenever the building, lot or map
        /// position changes.
        /// </summary>
        string PlacementUID = "placementSectionUID";

        LayerFieldFormViewHelper FormViewHelper;

        FM.Service.ViewReport report;

        /// <summary>
        /// Settings for the current classification. While null, the product and warranty sections
        /// fall back to being shown, subject to the classification's own flags.
        /// </summary>
        FM.Service.RPC_ClassificationSettings classificationSettings;

        public AddAssetPage(AssetMobile asset, bool isNewAsset = false, ViewReport report = null, Lot lot = null)
        {
            if (report != null)
            {
                this.report = report;
            }


            // Handlers are attached before InitializeComponent and SetupUI, so view model events
            // raised during setup already reach the page.
            ViewModel = new AddAssetViewModel(asset, isNewAsset, report, lot);
            BindingContext = ViewModel;
            ViewModel.SendHandler += Send_Clicked;
            ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;
            ViewModel.ClassificationChanged += ClassificationChanged;
            ViewModel.DeleteClicked += ViewModel_DeleteClicked;

            InitializeComponent();

            // Created after InitializeComponent and before SetupUI, because UpdateLayerFields uses
            // this helper to build the layer sections.
            FormViewHelper = new LayerFieldFormViewHelper(ViewModel.Asset.LayerData, Navigation);

            SetupUI();

            // Temp directory cleanup runs on a background task whose result is discarded, so it
            // does not delay opening the page.
            _ = Task.Factory.StartNew(() => DocumentFileUtilities.CleanUpDocumentFileTempDirectory());
        }

        /// <summary>
        /// Shorthand for editing an existing asset: it chains with isNewAsset false and no lot.
        /// </summary>
        public AddAssetPage(AssetMobile asset, ViewReport report) : this(asset, false, report)
        {
            this.report = report;
        }

        /// <summary>
        /// Asks for confirmation first. On Cancel nothing happens. On Delete the asset is deleted,
        /// the modal is closed, and only then is DeleteCompleted raised.
        /// </summary>
        async void ViewModel_DeleteClicked(object sender, EventArgs e)
        {
            bool ok = await DisplayAlert(L.T("Delete asset?"), L.T("Are you sure you want to delete this asset?"), L.T("Delete"), L.T("Cancel"));
            if (ok)
            {
                ViewModel.Delete();
                await Navigation.PopModalAsyncFixed(true);
                DeleteCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This runs as async void from the constructor and is not awaited. Everything after the
        /// classification settings await runs later, so the form is empty until those settings
        /// arrive.
        /// </summary>
        async void SetupUI()
        {
            // A MasterID of zero or less marks an asset with no stored record, so there is nothing
            // to delete and the Delete button is removed.
            if (ViewModel.Asset.MasterID <= 0)
            {
                ToolbarItems.Remove(DeleteButton);
            }

            // On iOS the Send item shows no icon, and a left-side Cancel item is added to close
            // the modal.
            if (Device.OS == TargetPlatform.iOS)
            {
                SendButton.Icon = null;

                var cancelToolbarItem = new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary, Command = new Command((x) => Navigation.PopModalAsyncFixed(true)) };
                cancelToolbarItem.SetIsLeftBarButton(true);
                ToolbarItems.Add(cancelToolbarItem);
            }

            classificationSettings = await FMUtilities.GetClassificationSettings(ViewModel.Asset.ClassificationMasterID);

            EditView.Items = GetEditItems();

            // Order matters here. The product section goes to index 2 and the warranty section to
            // index 3, the layer sections are appended, and the meter section is inserted at 2.
            // The result is main, placement, meter, product, warranty, then the layers.
            UpdateProductFields();
            UpdateWarrantyFields();
            UpdateLayerFields();
            UpdateMeterFields();
        }

        /// <summary>
        /// Builds the two sections that are always present. The untitled main section holds name,
        /// description, classification, disciplines and photos, and the placement section follows
        /// it at index 1.
        /// </summary>
        List<FormSection> GetEditItems()
        {
            var items = new List<FormSection>
            {
                new FormSection
                {
                    Title = "",
                    Children = new List<FormEntry>
                    {
                        new TextFormEntry(ViewModel, nameof(ViewModel.Name), null) { Label = Language.Translate("Asset name"), IsTitle = true },
                        new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Description), "") {Label = Language.Translate("Description"), MinimumLines = 1},
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.ClassificationName), null, null) { Label = Language.Translate("Classification"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Classification_Tapped(), IsRequired = true},
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.DisciplineName), null, null) { Label = Language.Translate("Disciplines"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Discipline_Tapped(), IsRequired = true},
                        new PhotoFormEntry(this, ViewModel, nameof(ViewModel.Photos)),
                    }
                }
            };

            items.Add(GetPlacementSection());

            return items;

        }

        public FormSection GetProductItems()
        {
            return new FormSection
            {
                UID = "Products",
                Title = L.T("Product"),
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry (ViewModel, nameof(ViewModel.ProductName), null, null) { Label = Language.Translate("Product name"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Product_Tapped() },
                }
            };
        }

        public FormSection GetMeterItems()
        {
            return new FormSection
            {
                UID = "Meters",
                Title = L.T("Meter"),
                Children = new List<FormEntry>
                {
                    new TextFormEntry(ViewModel, nameof(ViewModel.MeterNumber), null) { Label = Language.Translate("Meter number"), IsRequired = true },
                    new TextFormEntry(ViewModel, nameof(ViewModel.MeterDeliveryID), null) { Label = Language.Translate("Delivery ID") },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.MeterUnit), null, null) { Label = Language.Translate("Unit"), IsRequired = true, Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => MeterUnit_Tapped() },
                    new IntegerFormEntry(ViewModel, nameof(ViewModel.MeterOverflow), null) { Label = Language.Translate("Overflow"), IsRequired = true}
                }
            };
        }

        /// <summary>
        /// Swaps the placement section by its UID and always puts it back at index 1, directly
        /// after the main section, so the other sections keep their positions.
        /// </summary>
        void UpdatePlacementFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var section = GetPlacementSection();

            var oldSection = items.FirstOrDefault(x => x.UID == section.UID);
            if (oldSection != null)
            {
                items.Remove(oldSection);
            }

            items.Insert(1, section);

            EditView.UpdateItems(items);
        }

        /// <summary>
        /// Picks one of three layouts. With no building, map position or lot, it shows "Place on
        /// building" and "Place on map". With a map position or lot but no building, it shows the
        /// GPS entry and "Place on building". Otherwise a building is set, and it shows building,
        /// room and "Place on map".
        /// </summary>
        FormSection GetPlacementSection()
        {
            // The two "add" entries are bound to an empty property name, so they act only as
            // tappable action rows.
            var addBuildingEntry = new NavigateFormEntry(ViewModel, "", null, null)
            {
                Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                ImageTintColor = DaluxUtil.DaluxGreenColor,
                LabelColor = DaluxUtil.DaluxGreenColor
            };
            addBuildingEntry.Label = Language.Translate("Place on building");
            addBuildingEntry.CellAccessory = AccessoryType.DisclosureIndicator;
            addBuildingEntry.Clicked = Building_Tapped;

            var addMapEntry = new NavigateFormEntry(ViewModel, "", null, null)
            {
                Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                ImageTintColor = DaluxUtil.DaluxGreenColor,
                LabelColor = DaluxUtil.DaluxGreenColor
            };
            addMapEntry.Label = Language.Translate("Place on map");
            addMapEntry.CellAccessory = AccessoryType.DisclosureIndicator;
            addMapEntry.Clicked = Map_Tapped;

            if (ViewModel.Building == null && !ViewModel.MapPosition.HasValue && ViewModel.Lot == null)
                return new FormSection
                {
                    Title = Language.Translate("Placement"),
                    UID = PlacementUID,
                    Children = new List<FormEntry>
                                {
                                    addBuildingEntry,
                                    addMapEntry
                                }
                };
            else if (ViewModel.MapPosition.HasValue || ViewModel.Lot != null)
            {
                // With a building and a map position both set, this check fails and the code falls
                // through to the building layout below.
                if (ViewModel.Building == null)
                    return new FormSection
                    {
                        Title = Language.Translate("Placement"),
                        UID = PlacementUID,
                        Children = new List<FormEntry>
                        {
                            new NavigateFormEntry(ViewModel, nameof(ViewModel.LotName), null, null) { Label = Language.Translate("GPS"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Map_Tapped() },
                            addBuildingEntry
                        }
                    };
            }
            return new FormSection
            {
                Title = Language.Translate("Placement"),
                UID = PlacementUID,
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.BuildingName), null, null) { Label = Language.Translate("Building"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Building_Tapped() },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.RoomName), "ShowRoom", null) { Label = Language.Translate("Room"), Orientation = NavigateFormEntry.CellOrientation.Vertical, Clicked = () => Room_Tapped() },
                    addMapEntry
                }
            };
        }

        async void Map_Tapped()
        {
            // The picker opens with the current lot ID, or 0 when there is none, and the current
            // map position preselected.
            var page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.MapLot, LocationContext.Dalux), ViewModel.Lot?.MasterID ?? 0, ViewModel.MapPosition);
            page.SelectionFinishedHandler += PositionSelected;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// A map or lot choice clears the building, so the placement section switches to the GPS
        /// layout. The handler is detached first so a repeated event from the same page is ignored.
        /// </summary>
        void PositionSelected(object sender, SelectedLocation location)
        {
            (sender as SelectLocationPage).SelectionFinishedHandler -= PositionSelected;
            ViewModel.Lot = location.SelectedLot;
            ViewModel.MapPosition = location.SelectedPosition;
            ViewModel.Building = null;

            Navigation.PopAsyncFixed();
            UpdatePlacementFields();
        }

		/// <summary>
		/// Each list item carries an EnergyMobileUnitEnum value in Data, and the translated
		/// abbreviation is what the list shows.
		/// </summary>
		void MeterUnit_Tapped()
		{
            var items = new List<ListItem>();
            items.Add(new ListItem { Name = L.T("Liter oil (abbr)"), Data = EnergyMobileUnitEnum.LOil });
            items.Add(new ListItem { Name = L.T("Kilowatt hours (abbr)"), Data = EnergyMobileUnitEnum.kWh });
            items.Add(new ListItem { Name = L.T("Cubic meter water (abbr)"), Data = EnergyMobileUnitEnum.CubicMeterH2O });
            items.Add(new ListItem { Name = L.T("Megawatt hours (abbr)"), Data = EnergyMobileUnitEnum.MWh });
            items.Add(new ListItem { Name = L.T("Cubic meter natural gas (abbr)"), Data = EnergyMobileUnitEnum.CubicMeterNaturalGas });

            var selectItemPage = new SelectItemPage(L.T("Select unit"), items, null, SortType.nameasc);

            selectItemPage.ItemSelected += UnitSelected;
            Navigation.PushAsyncFixed(selectItemPage);

		}

        /// <summary>
        /// Stores the enum member's name as text, for example "kWh" for EnergyMobileUnitEnum.kWh,
        /// not the translated label.
        /// </summary>
        void UnitSelected(object sender, ListItem e)
        {
            ViewModel.MeterUnit = e.Data.ToString();

            Navigation.PopAsyncFixed();
        }

        void Product_Tapped()
        {
            // An empty classification code is passed to the filter, and the classification name is
            // passed to the list page separately.
            var page = new ProductListPage(CreateProductFilter(""), ViewModel.ClassificationName);
            page.ProductEventHandler += SelectProduct;
            Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// A null item or a MasterID of -1 clears the product. Any other item becomes a new
        /// ProductMobile holding only its ID, title and warranty.
        /// </summary>
        void SelectProduct(object sender, ProductListItem e)
        {
            if (e == null || e.MasterID == -1)
            {
                ViewModel.Product = null;
            }
            else
            {
                ViewModel.Product = new ProductMobile
                {
                    MasterID = e.MasterID,
                    Name = e.Title,
                    Warranty = e.Warranty
                };
            }
        }

		public FM.Service.ProductFilter CreateProductFilter(string classificationCode)
		{
			var filter = new FM.Service.ProductFilter();
            filter.ClassificationCode = classificationCode;

			return filter;
		}

        public FormSection GetWarrantyItems()
        {
            return new FormSection
            {
                UID = "Warranty",
                Title = L.T("Warranty"),
                Children = new List<FormEntry>
                {
                    new DateFormEntry (ViewModel, nameof(ViewModel.InstallDate), null) { Label = L.T("Install date") },
                    new DateFormEntry (ViewModel, nameof(ViewModel.WarrantyStartDate), null) { Label = L.T("Warranty start date") },
                    new DateFormEntry (ViewModel, nameof(ViewModel.WarrantyEndDate), null) { Label = L.T("Warranty end date") },
                    new LabelFormEntry (ViewModel, nameof(ViewModel.RemainingWarranty), null) { Label = L.T("Remaining warranty") }
                }
            };
        }

        /// <summary>
        /// Reloads the settings for the new classification before rebuilding, because the product
        /// and warranty checks read classificationSettings.
        /// </summary>
        async void ClassificationChanged(object sender, ClassificationMobile e)
        {
            classificationSettings = await FMUtilities.GetClassificationSettings(ViewModel.Asset.ClassificationMasterID);

            UpdateProductFields();
            UpdateWarrantyFields();
            UpdateLayerFields();
            UpdateMeterFields();
        }

        /// <summary>
        /// The product section is shown only when the settings allow it (or are null) and the
        /// classification's ShowProducts is true. A null classification hides it.
        /// </summary>
        void UpdateProductFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var section = GetProductItems();

            var oldSection = items.FirstOrDefault(x => x.UID == section.UID);
            if (oldSection != null)
            {
                items.Remove(oldSection);
            }

            var showSection = true;
            if (classificationSettings != null) {
                showSection = classificationSettings.ShowProduct;
            }

            if (showSection)
            {

                if (ViewModel.Classification?.ShowProducts == true)
                {
                    // After the old section is removed, a list of main and placement only has a
                    // count of 2, so Add also puts the product section at index 2.
                    if (items.Count > 2)
                    {
                        items.Insert(2, section);
                    }
                    else
                    {
                        items.Add(section);
                    }
                }
            }

            EditView.UpdateItems(items);
        }

        /// <summary>
        /// Uses the same rules as the product section, with ShowWarranty in place of ShowProducts.
        /// It goes at index 3, or at the end when there are three or fewer sections.
        /// </summary>
        void UpdateWarrantyFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var section = GetWarrantyItems();

            var oldSection = items.FirstOrDefault(x => x.UID == section.UID);
            if (oldSection != null)
            {
                items.Remove(oldSection);
            }

            var showSection = true;
            if (classificationSettings != null)
            {
                showSection = classificationSettings.ShowWarranty;
            }

            if (showSection)
            {

                if (ViewModel.Classification?.ShowWarranty == true)
                {
                    if (items.Count > 3)
                    {
                        items.Insert(3, section);
                    }
                    else
                    {
                        items.Add(section);
                    }
                }
            }

            EditView.UpdateItems(items);
        }

        /// <summary>
        /// Removes every existing section whose UID matches a newly generated layer section, then
        /// appends the new set. Layer sections therefore always end up at the end of the list.
        /// </summary>
        void UpdateLayerFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var sections = FormViewHelper.GetFormSections(ViewModel.LayerFields);

            var uids = sections.Select((p) => p.UID);

            var oldSections = items.Where(x => uids.Contains(x.UID)).ToList();

            if (oldSections != null)
            {
                foreach (var section in oldSections)
                {
                    items.Remove(section);
                }
            }

            items.AddRange(sections);

            EditView.UpdateItems(items);
        }

        void UpdateMeterFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var section = GetMeterItems();

            var oldSection = items.FirstOrDefault(x => x.UID == section.UID);
            if (oldSection != null)
            {
                items.Remove(oldSection);
            }

            // For a meter classification with no meter, a new meter is created with an overflow of
            // 99999. An existing meter has its number, delivery ID, overflow (truncated to int)
            // and unit copied into the view model.
            if (ViewModel.Classification?.IsMeter == true)
            {
				if (ViewModel.Asset.Meter == null)
				{
                    ViewModel.Asset.Meter = new MeterMobile { OverflowValue = 99999 };
				}
                else
                {
                    ViewModel.MeterNumber = ViewModel.Asset.Meter.MeterNumber;
                    ViewModel.MeterDeliveryID = ViewModel.Asset.Meter.DeliveryID;
                    ViewModel.MeterOverflow = (int)ViewModel.Asset.Meter.OverflowValue;
                    ViewModel.MeterUnit = ViewModel.Asset.Meter.Unit.ToString();
                }
                // Inserted at index 2, right after placement. This needs at least two sections in
                // the list, which GetEditItems supplies.
                items.Insert(2, section);
            }

            EditView.UpdateItems(items);
        }

        void Classification_Tapped()
        {
            // When the classification cache is empty, a cache update is started and the method
            // returns without opening the picker, so the user has to tap again.
            if (UserCache.Instance.AssetHierarchyCache.Classifications == null || UserCache.Instance.AssetHierarchyCache.Classifications.Count == 0)
            {
                UserCache.Instance.AssetHierarchyCache.Update(false, true);
                return;
            }

            var page = new SelectTreeItemPage(L.T("Select classification"), UserCache.Instance.AssetHierarchyCache.ClassificationHierarchy, ViewModel.ClassificationMasterID);
            page.ItemSelected += ClassificationSelected;
            Navigation.PushAsyncFixed(page);
        }

        void ClassificationSelected(object sender, global::Common.Controls.Tree.TreeNode treeNode)
        {
            // A null node gives ID 0, and only a positive ID is saved to UserConfig as the last
            // used classification.
            ViewModel.ClassificationMasterID = treeNode?.ID ?? 0;

            if (ViewModel.ClassificationMasterID > 0)
            {
                UserConfig.Instance.LastUsedClassificationMasterID = ViewModel.ClassificationMasterID;
                UserConfig.Instance.Save();
            }

            Navigation.PopAsyncFixed();
        }

        void Discipline_Tapped()
        {
            // A null discipline list is replaced by an empty one, so the picker opens with nothing
            // preselected.
            var page = new SelectDisciplinesPage(ViewModel.Asset.DisciplineMasterIDs ?? new List<int>());

            page.ItemsSelected += DisciplinesSelected;
            Navigation.PushAsyncFixed(page);
        }

        void DisciplinesSelected(object sender, List<int> selectedMasterIDs)
        {
            ViewModel.DisciplineMasterIDs = selectedMasterIDs;

            Navigation.PopAsyncFixed();
        }

        async void Building_Tapped()
        {
            var settings = new SelectLocationPageSettings(SelectLocationType.SelectBuildingForAsset, LocationContext.Dalux);
            var page = new SelectLocationPage(settings, ViewModel.Building?.MasterID ?? 0);
            page.SelectionFinishedHandler += Page_BuildingSelected;
            await Navigation.PushAsyncFixed(page);
        }

        void Page_BuildingSelected(object sender, SelectedLocation location)
        {
            // The map position is not cleared here. Once a building is set, GetPlacementSection
            // uses the building layout even if a map position exists.
            ViewModel.Building = location.SelectedBuilding;
            UpdatePlacementFields();
            Navigation.PopAsyncFixed();
        }

        async void Room_Tapped()
        {
            // The room picker opens on the asset's building, its current room and its stored map
            // coordinates.
            var page = new SelectRoomPage(ViewModel.Asset.RelatedBuildingMasterID, ViewModel.Asset.RelatedRoomMasterID, new RalsaRo.Geometry2D.Double2(ViewModel.Asset.MapX, ViewModel.Asset.MapY));
            page.RoomSelected += RoomSelected;
            page.PositionSelected += PositionSelected;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Both handlers are detached, because the room page can raise either RoomSelected or
        /// PositionSelected. Choosing a whole room clears the position, and the floor comes from
        /// the room.
        /// </summary>
        void RoomSelected(object sender, RoomMobile e)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelected;
            (sender as SelectRoomPage).PositionSelected -= PositionSelected;

            ViewModel.Room = e;
            ViewModel.Position = null;
            ViewModel.FloorMasterID = e.FloorMasterId;

            // The pop is queued on the main thread because this event may arrive from another
            // thread.
            Device.BeginInvokeOnMainThread(
                () => Navigation.PopAsyncFixed()
            );
        }

        /// <summary>
        /// This overload handles a point picked on a drawing. It sets the room, the coordinates,
        /// the floor and the drawing, and pops on the main thread in the same way.
        /// </summary>
        void PositionSelected(object sender, FM.Common.ViewModels.RoomMobileAndMapPos pos)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelected;
            (sender as SelectRoomPage).PositionSelected -= PositionSelected;

            ViewModel.Room = pos.RoomMobile;
            ViewModel.Position = new RalsaRo.Geometry2D.Double2(pos.MapX, pos.MapY);
            ViewModel.FloorMasterID = pos.FloorMasterID;
            ViewModel.DrawingMasterID = pos.DrawingMasterID;

            Device.BeginInvokeOnMainThread(
                () => Navigation.PopAsyncFixed()
            );
        }

        /// <summary>
        /// Closes the modal and then raises AddAssetSent with null event args.
        /// </summary>
        void Send_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsyncFixed(true);
            AddAssetSent?.Invoke(this, null);
        }
       
        void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
        {
            // Joins the field names after a header, for example ["Classification", "Disciplines"]
            // gives "The following fields are required:\n\nClassification, Disciplines".
            var message = Language.Translate("The following fields are required")+ ":\n\n" + string.Join(", ", missingFields);
            DisplayAlert(Language.Translate("Missing fields"), message, Language.Translate("OK"));
        }
    }
}
