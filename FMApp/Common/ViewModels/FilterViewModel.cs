/*
 * Backs the filter and sort page for work order lists. Each filter property reads and writes
 * straight through to a Filter instance, and setting a criterion also rebuilds a readable summary
 * string, with names joined by commas, for display. The constructor and Clear drive each criterion
 * through its setter so those summaries are recomputed, then swap in the final Filter and
 * SortHelper objects, whose setters re-announce every dependent property. FolderType limits which
 * statuses GetValidStatuses offers, and FilterType decides whether the type switch is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Common.Models;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class FilterViewModel : global::Common.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Holds the criteria being edited. Every filter property below reads and writes its
        /// fields, so it must be set before any of them is used.
        /// </summary>
        private Filter filter;
        private FMApp.Common.Models.SortHelper _sortHelper;
        private string _filterStatus;
        private string _sectionStatus;
        private string _filterDeadline;
        private string _filterPriority;
        private string _filterBuildingName;
        private string _filterRoomName;
        private string _filterDisciplines;
        private string _sortType;
        private bool _showTypeSwitch;
        private FM.Common.Caching.FilterType _filterType;
        private ViewContentTypeEnum _folderType;
        private CalbedexFmObjectTypeEnum _objectType;

        /// <summary>
        /// Replacing the Filter raises a change notification for each property that reads through
        /// it, since their values all change at once. An equal instance is ignored.
        /// </summary>
        public Filter Filter
        {
            get { return filter; }
            private set
            {
                if (Equals(filter, value))
                    return;
                filter = value;
                OnPropertyChanged(nameof(BuildingFilter));
                OnPropertyChanged(nameof(RoomFilter));
                OnPropertyChanged(nameof(StatusFilter));
                OnPropertyChanged(nameof(SectionFilter));
                OnPropertyChanged(nameof(DeadlineFilter));
                OnPropertyChanged(nameof(PriorityFilter));
                OnPropertyChanged(nameof(DisciplineFilter));
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(Filter));
            }
        }

        /// <summary>
        /// Follows the same pattern as Filter: replacing the helper re-announces
        /// SelectedSortingType, which reads through it.
        /// </summary>
        public FMApp.Common.Models.SortHelper SortHelper
        {
            get { return _sortHelper; }
            private set
            {
                if (Equals(_sortHelper, value))
                    return;
                _sortHelper = value;
                OnPropertyChanged(nameof(SelectedSortingType));
                OnPropertyChanged(nameof(SortHelper));
            }
        }

        #region Filter

        /// <summary>
        /// A new building also updates FilterBuildingName from its Name, so the value is expected
        /// to be non-null.
        /// </summary>
        public Building BuildingFilter
        {
            get { return Filter.Building; }
            set
            {
                if (Equals(BuildingFilter, value))
                    return;
                Filter.Building = value;
                FilterBuildingName = value.Name;
                OnPropertyChanged(nameof(BuildingFilter));
            }
        }

        /// <summary>
        /// Like BuildingFilter, this reads the new room's Name for FilterRoomName.
        /// </summary>
        public RoomMobile RoomFilter
        {
            get { return Filter.Room; }
            set
            {
                if (Equals(RoomFilter, value))
                    return;
                Filter.Room = value;
                FilterRoomName = value.Name;
                OnPropertyChanged(nameof(RoomFilter));
            }
        }

        /// <summary>
        /// Lists compare by reference, so assigning a new list with the same items still updates
        /// the filter and its summary. For example, two statuses produce their two StatusToString
        /// texts joined with ", ".
        /// </summary>
        public List<WorkOrderStatusEnum> StatusFilter
        {
            get { return Filter.WorkOrderStatus; }
            set
            {
                if (Equals(StatusFilter, value))
                    return;
                Filter.WorkOrderStatus = value;
                FilterStatus = string.Join(", ",
                    value.Select(WorkOrderUtilities.StatusToString).ToList());

                OnPropertyChanged(nameof(StatusFilter));
            }
        }

        public string FilterStatus
        {
            get { return _filterStatus; }
            set
            {
                if (value == _filterStatus)
                    return;
                _filterStatus = value;
                OnPropertyChanged(nameof(FilterStatus));
            }
        }

        /// <summary>
        /// The summary is the section names joined with ", ". An empty list gives an empty string.
        /// </summary>
        public List<Section> SectionFilter
        {
            get { return Filter.Sections; }
            set
            {
                if (Equals(SectionFilter, value))
                    return;
                Filter.Sections = value;
                SectionStatus = string.Join(", ", value.Select(x => x.Name).ToList());

                OnPropertyChanged(nameof(SectionFilter));
            }
        }


        public string SectionStatus
        {
            get { return _sectionStatus; }
            set
            {
                if (value == _sectionStatus)
                    return;
                _sectionStatus = value;
                OnPropertyChanged(nameof(SectionStatus));
            }
        }

        /// <summary>
        /// The enum compares by value, so reassigning the current deadline does nothing and leaves
        /// FilterDeadline as it was.
        /// </summary>
        public WorkOrderDueFilterEnum DeadlineFilter
        {
            get { return Filter.WorkOrderDueFilter; }
            set
            {
                if (DeadlineFilter == value)
                    return;
                Filter.WorkOrderDueFilter = value;
                FilterDeadline = WorkOrderUtilities.DueFilterToString(value);
                OnPropertyChanged(nameof(DeadlineFilter));
            }
        }

        public string FilterDeadline
        {
            get { return _filterDeadline; }
            set
            {
                if (value == _filterDeadline)
                    return;
                _filterDeadline = value;
                OnPropertyChanged(nameof(FilterDeadline));
            }
        }

        /// <summary>
        /// The summary is built from PriorityToString for each priority, in list order.
        /// </summary>
        public List<WorkOrderPriority> PriorityFilter
        {
            get { return Filter.WorkOrderPriority; }
            set
            {
                if (Equals(PriorityFilter, value))
                    return;
                Filter.WorkOrderPriority = value;
                FilterPriority = string.Join(", ",
                    value.Select(WorkOrderUtilities.PriorityToString).ToList());

                OnPropertyChanged(nameof(PriorityFilter));
            }
        }

        public string FilterPriority
        {
            get { return _filterPriority; }
            set
            {
                if (value == _filterPriority)
                    return;
                _filterPriority = value;
                OnPropertyChanged(nameof(FilterPriority));
            }
        }

        public string FilterBuildingName
        {
            get { return _filterBuildingName; }
            set
            {
                if (value == _filterBuildingName)
                    return;
                _filterBuildingName = value;
                OnPropertyChanged(nameof(FilterBuildingName));
            }
        }

        public string FilterRoomName
        {
            get { return _filterRoomName; }
            set
            {
                if (value == _filterRoomName)
                    return;
                _filterRoomName = value;
                OnPropertyChanged(nameof(FilterRoomName));
            }
        }

        /// <summary>
        /// Applied only when the value is non-null and the discipline cache is loaded. Otherwise
        /// the assignment is dropped, and Filter.Disciplines and its summary keep their old values.
        /// </summary>
        public List<int> DisciplineFilter
        {
            get { return Filter.Disciplines; }
            set
            {
                if (Equals(DisciplineFilter, value))
                    return;
                if (value != null && UserCache.Instance.AssetHierarchyCache?.Disciplines != null)
                {
                    Filter.Disciplines = value;
                    // The summary names come from cached disciplines whose MasterID is in the
                    // list, in cache order. IDs missing from the cache stay in the filter but do
                    // not appear in the text. For example, IDs [3, 7] with only 7 cached give just
                    // the name of discipline 7.
                    var selected =
                        UserCache.Instance.AssetHierarchyCache.Disciplines
                            .Where(d => value.Contains(d.MasterID)).ToList();
                    FilterDisciplines = string.Join(", ", selected.Select(mobile => mobile.Name).ToList());

                    OnPropertyChanged(nameof(DisciplineFilter));
                }
            }
        }

        public string FilterDisciplines
        {
            get { return _filterDisciplines; }
            set
            {
                if (value == _filterDisciplines)
                    return;
                _filterDisciplines = value;
                OnPropertyChanged(nameof(FilterDisciplines));
            }
        }

        /// <summary>
        /// Ordinal comparison means a change in letter case alone counts as a new search text.
        /// </summary>
        public string SearchText
        {
            get { return Filter.SearchText; }
            set
            {
                if (string.Equals(SearchText, value, StringComparison.Ordinal))
                    return;
                Filter.SearchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        #endregion

        #region SortHelper

        public string SortType
        {
            get { return _sortType; }
            set
            {
                if (string.Equals(_sortType, value, StringComparison.Ordinal))
                    return;
                _sortType = value;
                OnPropertyChanged(nameof(SortType));
            }
        }

        public bool ShowTypeSwitch
        {
            get { return _showTypeSwitch; }
            set
            {
                if (value == _showTypeSwitch)
                    return;
                _showTypeSwitch = value;
                OnPropertyChanged(nameof(ShowTypeSwitch));
            }
        }

        /// <summary>
        /// ShowTypeSwitch is recomputed before the new type is stored. It is true only for
        /// AllObjects and ComponentsOutdoorArea.
        /// </summary>
        public FilterType FilterType
        {
            get { return _filterType; }
            set
            {
                if (_filterType == value)
                    return;
                ShowTypeSwitch = value == FilterType.AllObjects || value == FilterType.ComponentsOutdoorArea; 
                if (value == _filterType)
                    return;
                _filterType = value;
                OnPropertyChanged(nameof(FilterType));
            }
        }

        /// <summary>
        /// Reads and writes through SortHelper, so SortHelper must already be non-null when this is
        /// used.
        /// </summary>
        public SortHelper.SortingType SelectedSortingType
        {
            get { return SortHelper.SelectedSortingType; }
            set
            {
                if (SelectedSortingType == value)
                    return;
                SortHelper.SelectedSortingType = value;
                OnPropertyChanged(nameof(SelectedSortingType));
            }
        }

        #endregion

        /// <summary>
        /// Selects which status set GetValidStatuses returns.
        /// </summary>
        public ViewContentTypeEnum FolderType
        {
            get { return _folderType; }
            set
            {
                if (_folderType == value)
                    return;
                _folderType = value;
                OnPropertyChanged(nameof(FolderType));
            }
        }

        public CalbedexFmObjectTypeEnum ObjectType
        {
            get { return _objectType; }
            set
            {
                if (_objectType == value)
                    return;
                _objectType = value;
                OnPropertyChanged(nameof(ObjectType));
            }
        }

        public FilterViewModel(Filter filter, FilterType filterType, FMApp.Common.Models.SortHelper sortHelper)
        {
            PageTitle = L.T("Filter");
            // Fresh objects give the setters below something to write into. When the caller passes
            // its own instances, these are replaced further down.
            Filter = new Filter();
            SortHelper = new FMApp.Common.Models.SortHelper();
            FilterType = filterType;
            if (filter != null)
            {
                // Copying each criterion through its setter fills in the display summaries. The
                // values land in the temporary Filter, which is dropped when the passed filter,
                // already holding the same values, is assigned.
                BuildingFilter = filter.Building;
                RoomFilter = filter.Room;
                DisciplineFilter = filter.Disciplines;
                StatusFilter = filter.WorkOrderStatus;
                PriorityFilter = filter.WorkOrderPriority;
                DeadlineFilter = filter.WorkOrderDueFilter;
                SectionFilter = filter.Sections;
                // Assigning the caller's Filter last makes it the live object, so later edits on
                // this page change the caller's instance directly.
                Filter = filter;
            }
            if (sortHelper != null)
            {
                // The sorting type is first written into the fresh helper. The caller's helper
                // then becomes live, and later sort changes modify it.
                SelectedSortingType = sortHelper.SelectedSortingType;
                this.SortHelper = sortHelper;
            }
            // Raised unconditionally because the enum setters skip values equal to the current
            // one. Without these lines, a default deadline or sorting type would never be
            // announced.
            OnPropertyChanged(nameof(DeadlineFilter));
            OnPropertyChanged(nameof(SelectedSortingType));
        }

        /// <summary>
        /// The resets go through the setters, so they are written into the current Filter and
        /// SortHelper first, which may be the caller's, and the summaries are recomputed. Both
        /// objects are then replaced with new instances, which re-announces all dependent
        /// properties.
        /// </summary>
        public void Clear()
        {
            // Empty objects are used rather than null because these setters read the value's Name.
            BuildingFilter = new Building();
            RoomFilter = new RoomMobile();
            // This reset passes through the discipline guard, so it is skipped when the discipline
            // cache is not loaded.
            DisciplineFilter = new List<int>();
            StatusFilter = new List<WorkOrderStatusEnum>();
            PriorityFilter = new List<WorkOrderPriority>();
            DeadlineFilter = WorkOrderDueFilterEnum.All;
            SectionFilter = new List<Section>();
            SelectedSortingType = FMApp.Common.Models.SortHelper.SortingType.Date;
            SearchText=null;
            Filter =new Filter();
            SortHelper = new FMApp.Common.Models.SortHelper();
        }

        /// <summary>
        /// Builds the statuses offered for the current FolderType. The three main work-order
        /// folders get the full list of thirteen, drafts get a seven-status subset, and any other
        /// folder gets an empty list.
        /// </summary>
        public List<WorkOrderStatusEnum> GetValidStatuses()
        {
            var validStatuses = new List<WorkOrderStatusEnum>();

            switch (FolderType)
            {
                case ViewContentTypeEnum.AllWorkOrdersMobile:
                case ViewContentTypeEnum.HandledWorkOrdersMobile:
                case ViewContentTypeEnum.CreatedWorkOrdersMobile:
                {
                    validStatuses.Add(WorkOrderStatusEnum.None);
                    validStatuses.Add(WorkOrderStatusEnum.Suggested);
                    validStatuses.Add(WorkOrderStatusEnum.Suggested_active);
                    validStatuses.Add(WorkOrderStatusEnum.Suggested_rejected);
                    validStatuses.Add(WorkOrderStatusEnum.Measure);
                    validStatuses.Add(WorkOrderStatusEnum.Ordered);
                    validStatuses.Add(WorkOrderStatusEnum.Processing);
                    validStatuses.Add(WorkOrderStatusEnum.Reported);
                    validStatuses.Add(WorkOrderStatusEnum.Closed);
                    validStatuses.Add(WorkOrderStatusEnum.Planned);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_recurring);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_ended);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_paused);
                    break;
                }
                case ViewContentTypeEnum.DraftWorkOrdersMobile:
                {
                    validStatuses.Add(WorkOrderStatusEnum.Measure);
                    validStatuses.Add(WorkOrderStatusEnum.Reported);
                    validStatuses.Add(WorkOrderStatusEnum.Closed);
                    validStatuses.Add(WorkOrderStatusEnum.Planned);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_recurring);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_ended);
                    validStatuses.Add(WorkOrderStatusEnum.Planned_paused);
                    break;
                }
            }

            return validStatuses;
        }
    }

    /// <summary>
    /// Bundles the selected object type with a Filter and a SortHelper into one event payload.
    /// </summary>
    public class FilterPageEventArgs : EventArgs
    {
        public CalbedexFmObjectTypeEnum SelectedObjectType { get; set; }
        public Filter Filter { get; set; }
        public SortHelper SortHelper { get; set; }
    }
}
