/*
 * Location page model that adds refresh, filter and create buttons plus registration markers to
 * the location picker. The buttons only raise events for the page to handle, and refresh first
 * asks both the building-polygon cache and the lot cache to update. GetRegistrationItems loads and
 * keeps the sign positions of the chosen object type that sit directly on the map.
 * GetNearestRegistrations turns those kept positions into callouts near a point, so it finds
 * nothing until a load has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Controls;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using FMApp.Common.Helpers;
using RalsaRo.Geometry2D;
using Xamarin.Forms;
using DrawingPageViewModel = Common.ViewModels.DrawingPageViewModel;

namespace FM.Common.ViewModels
{
    public class LocationViewModel : SelectLocationViewModel
    {
        /// <summary>
        /// Last loaded registrations. It starts empty, and a load that fails before the new list is
        /// built leaves the previous one in place.
        /// </summary>
        List<SignPosition> signPositions = new List<SignPosition>();

        public event EventHandler IsBusyChanged;
        public event EventHandler RefreshClicked;
        public event EventHandler CreateOnBuildingClicked;
        public event EventHandler FilterClicked;
        public event EventHandler ClearFilterClicked;
        public event EventHandler RegistrationsUpdated;

        public LocationViewModel(SelectLocationPageSettings settings) : base(settings)
        {
            PageTitle = L.T("Locations");
            RefreshClickedCommand = new Command(() =>
            {
                BuildingPolygonCache.Instance.Update(false, true);
                LotCache.Instance.Update(false, true);
                RefreshClicked?.Invoke(this, EventArgs.Empty);
            });
            CreateOnBuildingCommand = new Command(() => CreateOnBuildingClicked?.Invoke(this, EventArgs.Empty));
            FilterCommand = new Command(() => FilterClicked?.Invoke(this, EventArgs.Empty));
            ClearFilterCommand = new Command(() => ClearFilterClicked?.Invoke(this, EventArgs.Empty));
            // Keeps IsStillUpdatingAllBuildings current: every status change of the shared polygon
            // cache re-raises it.
            BuildingPolygonCache.Instance.StatusChanged += (sender, e) => OnPropertyChanged(nameof(IsStillUpdatingAllBuildings));
        }

        public ICommand RefreshClickedCommand { get; }
        public ICommand CreateOnBuildingCommand { get; }
        public ICommand FilterCommand { get; }
        public ICommand ClearFilterCommand { get; }

        public double TranslationY => CalbedexUtil.IPhoneXVerticalOffset;

        public bool IsStillUpdatingAllBuildings => BuildingPolygonCache.Instance.IsStillUpdatingAllBuildings;

        public bool NoCreationAccess => UserCache.Instance.Settings.NoCreationAccess;

        /// <summary>
        /// Forwards the base class's busy-change hook as an event for the page.
        /// </summary>
        protected override void OnIsBusyChanged()
        {
            IsBusyChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Registrations and filter
        CalbedexFmObjectTypeEnum objectTypeToDisplay = CalbedexFmObjectTypeEnum.WorkOrder;
        /// <summary>
        /// Setting the type only raises RegistrationsUpdated, even when the value is unchanged.
        /// Nothing is reloaded here, so listeners call GetRegistrationItems themselves.
        /// </summary>
        public CalbedexFmObjectTypeEnum ObjectTypeToDisplay
        {
            get => objectTypeToDisplay;
            set
            {
                objectTypeToDisplay = value;
                RegistrationsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        string filterText;
        public string FilterText
        {
            get => filterText;
            set
            {
                filterText = value;
                OnPropertyChanged();
            }
        }

        string filterSubText;
        public string FilterSubText
        {
            get => filterSubText;
            set
            {
                filterSubText = value;
                OnPropertyChanged();
            }
        }

        bool showFilterButton = true;
        public bool ShowFilterButton
        {
            get => showFilterButton;
            set
            {
                showFilterButton = value;
                OnPropertyChanged();
            }
        }

        bool showFilterBar;
        public bool ShowFilterBar
        {
            get => showFilterBar;
            set
            {
                showFilterBar = value;
                OnPropertyChanged();
            }
        }

        public async Task<List<SignPosition>> GetRegistrationItems()
        {
            try
            {
                var type = DrawingPageViewModel.SignType(ObjectTypeToDisplay);
                // Keeps only geolocated registrations with no drawing or floor. Master IDs at or
                // below 0 count as none, and a latitude or longitude of exactly 0 counts as no
                // position.
                signPositions = (await WS.S.GetSignPositionsAsync())
                    .Where(x => x.ObjectType == type && x.DrawingMasterID <= 0 && x.FloorMasterID <= 0 && x.Latitude != 0 && x.Longitude != 0)
                    .ToList();

                // Filter choices are rebuilt from the freshly kept list for the location-page
                // filter.
                DrawingPageViewModel.FetchFilterItems(signPositions, type, FilterType.LocationPageFilter);
            }
            catch (Exception e)
            {
                // The error is reported and swallowed, and the caller still gets whatever list is
                // held.
                DaluxUtil.ReportError(e);
            }
            return signPositions;
        }

        public List<DrawingCalloutItem> GetNearestRegistrations(Double2 canvasPosition, Func<Double2, Double2> mapToCanvasSpace, double zoomLevel)
        {
            // Matches come from the last loaded list; each is wrapped as a callout whose TypeID is
            // the number of its mapped object type.
            return DrawingUtilities.GetNearestRegistrations(signPositions, canvasPosition, mapToCanvasSpace, zoomLevel)
                .Select(x => (DrawingCalloutItem)new FMDrawingCalloutItem(x) { TypeID = (int)CalloutType(x.ObjectType) })
                .ToList();
        }

        /// <summary>
        /// Help-desk entries map to tickets, building parts to asset parts, and every other sign
        /// type to work orders.
        /// </summary>
        static CalbedexFmObjectTypeEnum CalloutType(CalbedexFmObjectTypeEnum signType)
        {
            switch (signType)
            {
                case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry:
                    return CalbedexFmObjectTypeEnum.Ticket;
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return CalbedexFmObjectTypeEnum.AssetPart;
                default:
                    return CalbedexFmObjectTypeEnum.WorkOrder;
            }
        }
        #endregion
    }
}
