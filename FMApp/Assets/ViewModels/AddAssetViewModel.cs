/*
 * Edits one AssetMobile through a form. Most setters write straight into the wrapped Asset and
 * raise change notifications for the display strings that depend on them. Placement setters
 * (building, room, lot, map position) set Asset.PlacementChanged, and changing the building also
 * clears the room, position, floor and drawing. Send runs ValidateForm and reports missing fields
 * through MissingFieldsHandler. When validation passes, it drops the meter unless the
 * classification is a meter, copies the photos, queues an edit AssetAction in the outbox, fires
 * it, and then raises SendHandler. DeleteCommand only raises DeleteClicked, while the public
 * Delete queues a delete action the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.Caching.Synchronization;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Rooms.Caching;
using FM.Service;
using RalsaRo.Geometry2D;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class AddAssetViewModel : ViewModelBase
    {
        public event EventHandler SendHandler;
        /// <summary>
        /// Receives the localized names of every missing field found in one validation pass, not
        /// just the first one.
        /// </summary>
        public event EventHandler<List<string>> MissingFieldsHandler;
        /// <summary>
        /// Carries Classification as it is looked up after the new id is stored.
        /// </summary>
        public event EventHandler<ClassificationMobile> ClassificationChanged;
        public event EventHandler DeleteClicked;

        public AssetMobile Asset { get; }

        public ICommand SendCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Read through UserCache on each access, so it always uses the cache instance that is
        /// current at that moment.
        /// </summary>
        AssetHierarchyCache HierarchyCache => UserCache.Instance.AssetHierarchyCache;

        /// <summary>
        /// The building is resolved from BuildingCache by the asset's building id. A non-null lot
        /// overrides the asset's lot id.
        /// </summary>
        public AddAssetViewModel(AssetMobile asset, bool isNewAsset, ViewReport report, Lot lot)
        {
            Asset = asset;
            PageTitle = isNewAsset ? L.T("New asset") : L.T("Edit asset");
            building = BuildingCache.Instance.GetBuilding(asset.RelatedBuildingMasterID);
            this.lot = lot;
            if (lot != null)
            {
                // Written to the asset directly rather than through the Lot setter, so opening the
                // form with a lot does not set PlacementChanged.
                Asset.RelatedLotMasterID = lot.MasterID;
            }
            // NaN latitude is the "no map position" marker that the MapPosition setter writes on
            // null, so a position is restored only when the asset has a lot and a real latitude.
            if (Asset.RelatedLotMasterID > 0 && !double.IsNaN(Asset.Latitude))
            {
                mapPosition = new Double2(Asset.Latitude, Asset.Longitude);
            }
            // Kept as the enum's name string for the MeterUnit property. It is null when the asset
            // has no meter.
            meterUnit = Asset.Meter?.Unit.ToString();

            SendCommand = new Command(Send);
            DeleteCommand = new Command(() => DeleteClicked?.Invoke(this, EventArgs.Empty));
        }

        #region Asset

        public string Name
        {
            get { return Asset.Name; }
            set { Asset.Name = value; OnPropertyChanged(); }
        }

        public string Description
        {
            get { return Asset.Description; }
            set { Asset.Description = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Looked up from the hierarchy cache on every get, so ValidateForm and Send each repeat
        /// the lookup.
        /// </summary>
        public ClassificationMobile Classification => HierarchyCache.GetClassification(Asset.ClassificationMasterID);

        public int ClassificationMasterID
        {
            get { return Asset.ClassificationMasterID; }
            set
            {
                // Re-selecting the same id returns early, so no notifications and no
                // ClassificationChanged event are raised.
                if (Asset.ClassificationMasterID == value)
                    return;
                Asset.ClassificationMasterID = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ClassificationName));
                ClassificationChanged?.Invoke(this, Classification);
            }
        }

        /// <summary>
        /// For example, Code "A1" and Name "Pump" give "A1 Pump". An empty code gives " Pump",
        /// which Trim turns into "Pump".
        /// </summary>
        public string ClassificationName => Classification == null ? "" : (Classification.Code + " " + Classification.Name).Trim();

        public List<int> DisciplineMasterIDs
        {
            get { return Asset.DisciplineMasterIDs; }
            set
            {
                Asset.DisciplineMasterIDs = value;
                // The first id in the list also becomes the single DisciplineMasterID. A null or
                // empty list stores 0.
                Asset.DisciplineMasterID = value?.FirstOrDefault() ?? 0;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisciplineName));
            }
        }

        /// <summary>
        /// Names come out in the cache's order, not in selection order. Selected ids missing from
        /// the cache are silently dropped, and a null cache list or a null id list gives "".
        /// </summary>
        public string DisciplineName => string.Join(", ", (HierarchyCache.Disciplines ?? new List<DisciplineMobile>())
            .Where(d => Asset.DisciplineMasterIDs?.Contains(d.MasterID) == true).Select(d => d.Name));

        /// <summary>
        /// Send converts each file's bytes into a MobilePhoto and replaces Asset.Photos with the
        /// result.
        /// </summary>
        ObservableCollection<DocumentFile> photos = new ObservableCollection<DocumentFile>();
        public ObservableCollection<DocumentFile> Photos
        {
            get { return photos; }
            set { photos = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Fields for the building-part object type, narrowed by the layer fields of the current
        /// classification. They are recomputed on each get, and ValidateForm checks the obligatory
        /// ones.
        /// </summary>
        public List<LayerFieldMobile> LayerFields => LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.BP_BuildingPart, HierarchyCache.GetLayerFieldsForClassification(Asset.ClassificationMasterID));

        #endregion

        #region Placement

        Building building;
        public Building Building
        {
            get { return building; }
            set
            {
                // The room, position, floor and drawing belong to the old building, so all are
                // reset. Setting Room also raises the RoomName notification.
                building = value;
                Asset.RelatedBuildingMasterID = value?.MasterID ?? 0;
                Asset.BuildingName = value?.Name ?? "";
                Room = null;
                Position = null;
                FloorMasterID = 0;
                DrawingMasterID = 0;
                Asset.PlacementChanged = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BuildingName));
                OnPropertyChanged(nameof(ShowRoom));
            }
        }

        /// <summary>
        /// Falls back to the name stored on the asset when the building id wasn't found in
        /// BuildingCache.
        /// </summary>
        public string BuildingName => building?.Name ?? Asset.BuildingName;

        public bool ShowRoom => building != null;

        /// <summary>
        /// Write-only. A null room stores id 0 and an empty name.
        /// </summary>
        public RoomMobile Room
        {
            set
            {
                Asset.RelatedRoomMasterID = value?.MasterID ?? 0;
                Asset.RoomName = value?.Name ?? "";
                Asset.PlacementChanged = true;
                OnPropertyChanged(nameof(RoomName));
            }
        }

        // A new asset may come with only its room's id (made with a room chosen)
        public string RoomName => string.IsNullOrEmpty(Asset.RoomName) ? RoomReportCache.Instance.GetRoom(Asset.RelatedRoomMasterID)?.Name : Asset.RoomName;

        /// <summary>
        /// Write-only. Null stores map coordinates 0, 0.
        /// </summary>
        public Double2? Position
        {
            set
            {
                Asset.MapX = value?.X ?? 0;
                Asset.MapY = value?.Y ?? 0;
            }
        }

        /// <summary>
        /// Write-only, with no notification and no PlacementChanged. The Building setter resets it
        /// to 0.
        /// </summary>
        public int FloorMasterID
        {
            set { Asset.RelatedFloorMasterID = value; }
        }

        public int DrawingMasterID
        {
            set { Asset.RelatedDrawingMasterID = value; }
        }

        Lot lot;
        /// <summary>
        /// A null lot stores id 0. LotName is notified because it shows the lot name first.
        /// </summary>
        public Lot Lot
        {
            get { return lot; }
            set
            {
                lot = value;
                Asset.RelatedLotMasterID = value?.MasterID ?? 0;
                Asset.PlacementChanged = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LotName));
            }
        }

        Double2? mapPosition;
        public Double2? MapPosition
        {
            get { return mapPosition; }
            set
            {
                mapPosition = value;
                // X is stored as latitude and Y as longitude. Null stores NaN, which the
                // constructor treats as "no position".
                Asset.Latitude = value?.X ?? double.NaN;
                Asset.Longitude = value?.Y ?? double.NaN;
                Asset.PlacementChanged = true;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LotName));
            }
        }

        /// <summary>
        /// The lot name wins. Otherwise the coordinates are shown to five decimals in the current
        /// culture, for example (59.3293, 18.0686) gives "59.32930, 18.06860". With neither, the
        /// result is "".
        /// </summary>
        public string LotName => lot?.Name ?? (mapPosition.HasValue ? mapPosition.Value.X.ToString("0.00000") + ", " + mapPosition.Value.Y.ToString("0.00000") : "");

        #endregion

        #region Product and warranty

        public ProductMobile Product
        {
            get { return Asset.Product; }
            set
            {
                Asset.Product = value;
                // A null product stores ProductMasterID 0.
                Asset.ProductMasterID = value?.MasterID ?? 0;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProductName));
            }
        }

        public string ProductName => Asset.Product?.Name ?? "";

        public DateTime? InstallDate
        {
            get { return Asset.InstallationDate; }
            set { Asset.InstallationDate = value; OnPropertyChanged(); }
        }

        public DateTime? WarrantyStartDate
        {
            get { return Asset.WarrantyStartDate; }
            set { Asset.WarrantyStartDate = value; OnPropertyChanged(); }
        }

        public DateTime? WarrantyEndDate
        {
            get { return Asset.WarrantyEndDate; }
            set
            {
                Asset.WarrantyEndDate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RemainingWarranty));
            }
        }

        /// <summary>
        /// Whole months approximated as days left / 30.44, truncated. For example, 100 days left
        /// gives 3.28 and shows "3 months". A null or past end date gives "", because a lifted
        /// comparison with null is false.
        /// </summary>
        public string RemainingWarranty => Asset.WarrantyEndDate > DateTime.Now ? (int)((Asset.WarrantyEndDate.Value - DateTime.Now).TotalDays / 30.44) + " " + L.T("months") : "";

        #endregion

        #region Meter

        public string MeterNumber
        {
            get { return Asset.Meter?.MeterNumber; }
            // Without a meter the value is discarded but the notification still fires, and the
            // getter keeps returning null.
            set { if (Asset.Meter != null) Asset.Meter.MeterNumber = value; OnPropertyChanged(); }
        }

        public string MeterDeliveryID
        {
            get { return Asset.Meter?.DeliveryID; }
            set { if (Asset.Meter != null) Asset.Meter.DeliveryID = value; OnPropertyChanged(); }
        }

        string meterUnit;
        public string MeterUnit
        {
            get { return meterUnit; }
            set
            {
                meterUnit = value;
                // The raw string is always kept, but Meter.Unit changes only when the string
                // parses to an EnergyMobileUnitEnum.
                if (Asset.Meter != null && Enum.TryParse(value, out EnergyMobileUnitEnum unit))
                    Asset.Meter.Unit = unit;
                OnPropertyChanged();
            }
        }

        public int? MeterOverflow
        {
            get { return (int?)Asset.Meter?.OverflowValue; }
            // Null is stored as 0, which ValidateForm then rejects because it requires a value
            // above 0.
            set { if (Asset.Meter != null) Asset.Meter.OverflowValue = value ?? 0; OnPropertyChanged(); }
        }

        #endregion

        /// <summary>
        /// Validation comes first, so nothing is queued or changed on the asset while fields are
        /// missing. The action is Edit for new and existing assets alike.
        /// </summary>
        void Send()
        {
            if (!ValidateForm())
                return;

            Asset.Action = AssetActionEnum.Edit;
            // Removes the meter from the asset itself whenever the classification is not a meter
            // (including when it is null), so this change stays on the Asset after Send.
            if (Classification?.IsMeter != true)
                Asset.Meter = null;
            Asset.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();

            Outbox<AssetAction>.Instance.AddAction(new AssetAction(Asset));
            Outbox<AssetAction>.Instance.Fire();

            SendHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs no validation and raises no SendHandler; it only queues and fires a delete action.
        /// </summary>
        public void Delete()
        {
            Asset.Action = AssetActionEnum.Delete;
            Outbox<AssetAction>.Instance.AddAction(new AssetAction(Asset));
            Outbox<AssetAction>.Instance.Fire();
        }

        /// <summary>
        /// Collects every missing field instead of stopping at the first. It returns true only when
        /// the list is empty.
        /// </summary>
        bool ValidateForm()
        {
            var missingFields = new List<string>();
            if (string.IsNullOrWhiteSpace(Asset.Name))
                missingFields.Add(L.T("Asset name"));
            if (Classification == null)
                missingFields.Add(L.T("Classification"));
            if (Asset.DisciplineMasterIDs == null || !Asset.DisciplineMasterIDs.Any())
                missingFields.Add(L.T("Disciplines"));
            // Meter fields are required only for meter classifications.
            if (Classification?.IsMeter == true)
            {
                if (string.IsNullOrWhiteSpace(MeterNumber))
                    missingFields.Add(L.T("Meter number"));
                if (string.IsNullOrEmpty(MeterUnit))
                    missingFields.Add(L.T("Unit"));
                // Written as a negated comparison so that a null overflow counts as missing: null
                // > 0 is false. A value of 0 also counts as missing.
                if (!(MeterOverflow > 0))
                    missingFields.Add(L.T("Overflow"));
            }
            foreach (var layerField in LayerFields.Where(x => x.IsObligatory))
            {
                // An obligatory layer field counts as missing when its string value in
                // Asset.LayerData is null or empty.
                if (string.IsNullOrEmpty(LayerFieldUtil.GetLayerFieldStringValue(Asset.LayerData, layerField)))
                    missingFields.Add(layerField.Name);
            }

            // The handler is raised only when at least one field is missing.
            if (missingFields.Any())
                MissingFieldsHandler?.Invoke(this, missingFields);
            return !missingFields.Any();
        }
    }
}
