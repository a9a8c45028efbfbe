/*
 * Presents the work orders of one folder as a searchable, filterable list, optionally split into
 * headed groups by deadline, distance or estate. Data flows from the shared work order list cache
 * into Cache_CacheChanged, which hands the loaded master IDs to the filter item cache. When that
 * cache reports a change, FilterItemCache_CacheChanged picks a grouping from SortHelper, and each
 * grouping ends in FlattenAndSetCollection, which turns the groups into one list with header rows
 * and passes it to the base class with the filter items. Changing the filter, the sort helper or
 * the sort direction re-enters that same path. Handlers attached in the constructor and in
 * Cache_CacheChanged are detached in DisposeViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Common.Models;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Common.Models;
using Xamarin.Forms;
using ClickCommand = Common.Utilities.ClickCommand;
using CalbedexUtil = Common.Utilities.CalbedexUtil;
using SortDirection = Common.ViewModels.SortDirection;

namespace FMApp.PreventiveMaintenance.ViewModels
{
  /// <summary>
  /// The base class lists WorkOrderCompactItem rows and searches FilterItem entries; IncludeItem
  /// matches the search items and GetOrderByDate orders the rows.
  /// </summary>
  public class WorkOrderListViewModel : ViewModelSearchableFM<WorkOrderCompactItem, FilterItem>
  {
    /// <summary>
    /// A non-null filter is applied at once and turns on the filter bar; otherwise the default
    /// empty filter object stays in place.
    /// </summary>
    public WorkOrderListViewModel(WorkOrderFolder folder, FMApp.Common.Models.Filter filter = null)
    {
      Folder = folder;

      PageTitle = folder.Name;

      RefreshCommand = new Command(() => { Update(); });

      ToggleSortOrderCommand = new Command(ToggleSortOrder);

      NewWorkOrderCommand = new Command(() => { NewWorkOrder(this, EventArgs.Empty); });

      ClearFilterCommand = new ClickCommand(() =>
      {
        ClearFilterClicked?.Invoke(this, null);
      });
      FilterCommand = new ClickCommand(() =>
      {
        FilterClicked?.Invoke(this, null);
      });

      // Flips the grouping direction held in SortHelper and rebuilds the grouped list, then also
      // flips the base OrderDirection and the persisted reverse flag through ToggleSortOrder.
      SortDirectionCommand = new ClickCommand(() =>
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
        {
          SortHelper.SortDirection = SortDirection.Asc;
        }
        else
        {
          SortHelper.SortDirection = SortDirection.Desc;
        }
        Cache_CacheChanged(null, null);
        ToggleSortOrder();
      });

      // Cache.Folder must be set before GetSortDirection, because that method reads the folder's
      // sort setting back from the cache.
      Cache.Folder = folder;
      OrderBy = SortType.Desc;
      OrderDirection = GetSortDirection();

      if (filter != null)
      {
        // When the value differs, assigning FmFilter runs SetFilterAndUpdateCache, so a rebuild
        // can start here, before the cache handlers below are attached.
        FmFilter = filter;
        ShowFilterBar = true;
      }

      // Example: a folder with the Default sort setting gives Asc, and with ReverseSortOrder saved
      // as true it becomes Desc.
      if (UserConfig.Instance.ReverseSortOrder)
        OrderDirection = NegateSortOrder(OrderDirection);

      Cache.CacheChanged += Cache_CacheChanged;
      Cache.Failed += Cache_Failed;

      // Reads Folder.ObjectType, so Folder must already be assigned, as it is at the top of the
      // constructor.
      UpdateStatus();
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
      base.OnPropertyChanged(name);

      //Store the count of the searched items
      if (name == "SearchedItems" && SearchedItems != null && SearchedItems is System.Collections.ObjectModel.ObservableCollection<WorkOrderCompactItem>)
      {
        // Rows whose ObjectType is Undefined are left out of the result count shown under the
        // filter bar.
        var itemCount = ((SearchedItems as System.Collections.ObjectModel.ObservableCollection<WorkOrderCompactItem>).Where(x => x.ObjectType != CalbedexFmObjectTypeEnum.Undefined))
          .Count();
        FilterSubText = $"{itemCount} {L.T("Results").ToLower()}";
      }
    }

    private bool _showFilterBar = false;

    public ICommand FilterCommand
    {
      get => _filterCommand;
      set
      {
        if (Equals(_filterCommand, value)) return;
        _filterCommand = value;
        OnPropertyChanged(nameof(FilterCommand));
      }
    }
    public event EventHandler FilterClicked;

    public ICommand SortDirectionCommand
    {
      get => _sortDirectionCommand;
      set
      {
        if (Equals(_sortDirectionCommand, value)) return;
        _sortDirectionCommand = value;
        OnPropertyChanged(nameof(SortDirectionCommand));
      }
    }
    public event EventHandler SortDirectionClicked;

    public ICommand ClearFilterCommand
    {
      get => _clearFilterCommand;
      set
      {
        if (Equals(_clearFilterCommand, value)) return;
        _clearFilterCommand = value;
        OnPropertyChanged(nameof(ClearFilterCommand));
      }
    }
    public event EventHandler ClearFilterClicked;

    public FMApp.Common.Models.Filter FmFilter
    {
      get => _fmFilter;
      set
      {
        if (Equals(_fmFilter, value)) return;
        _fmFilter = value;
        OnPropertyChanged(nameof(FmFilter));
        // Each filter change also sets the base Filter and reruns the rebuild through
        // Cache_CacheChanged.
        SetFilterAndUpdateCache(value);
      }
    }

    public void SetFilterAndUpdateCache(FMApp.Common.Models.Filter filter)
    {
      Filter = filter;
      Cache_CacheChanged(null, null);
    }

    public FMApp.Common.Models.SortHelper SortHelper
    {
      get => _sortHelper;
      set
      {
        if (Equals(_sortHelper, value)) return;
        _sortHelper = value;
        OnPropertyChanged(nameof(SortHelper));
        // A new sort helper can change both the grouping type and the direction, so the list is
        // rebuilt.
        Cache_CacheChanged(null, null);
      }
    }

    public event EventHandler NewWorkOrder;

    public ICommand NewWorkOrderCommand { get; private set; }
    public ICommand ToggleSortOrderCommand { get; private set; }

    public Command RefreshListCommand
    {
      get
      {
        // Created on first access and then reused; its can-execute check always returns true.
        return refreshListCommand ?? (refreshListCommand = new Command(ExecutePullToRefresh, () => true));
      }
    }

    /// <summary>
    /// Read from UserCache.Instance on every access rather than stored, so Folder assignments and
    /// event subscriptions go to that cache object.
    /// </summary>
    private WorkOrderListCache Cache
    {
      get
      {
        return UserCache.Instance.WorkOrderListCache;
      }
    }

    private FilterItemCache FilterItemCache
    {
      get
      {
        return UserCache.Instance.FilterItemCache;
      }
    }

    FMApp.Common.Models.Filter _fmFilter = new FMApp.Common.Models.Filter();
    FMApp.Common.Models.SortHelper _sortHelper = new FMApp.Common.Models.SortHelper();

    ICommand _filterCommand;
    ICommand _sortDirectionCommand;
    ICommand _clearFilterCommand;
    public WorkOrderFolder Folder;

    private Command refreshListCommand;

    /// <summary>
    /// ShowListNoBar and ShowListWithBar never both hold, and both are false while ShowNoData is
    /// set.
    /// </summary>
    public bool ShowListNoBar
    {
      get
      {
        return !ShowNoData && !ShowFilterBar;
      }
    }

    public bool ShowListWithBar
    {
      get
      {
        return !ShowNoData && ShowFilterBar;
      }
    }

    public bool ShowFilterBar
    {
      get
      {
        return _showFilterBar;
      }
      set
      {
        if (_showFilterBar == value)
          return;

        _showFilterBar = value;

        // Both list visibility properties depend on this flag, so they are raised along with it.
        OnPropertyChanged(nameof(ShowListNoBar));
        OnPropertyChanged(nameof(ShowListWithBar));
        OnPropertyChanged(nameof(ShowFilterBar));
      }
    }

    string _FilterText;
    public string FilterText
    {
      get
      {
        return _FilterText;
      }
      set
      {
        if (String.Equals(_FilterText, value, StringComparison.Ordinal))
          return;

        _FilterText = value;
        OnPropertyChanged(nameof(FilterText));
      }
    }
    string _FilterSubText;
    public string FilterSubText
    {
      get
      {
        return _FilterSubText;
      }
      set
      {
        if (String.Equals(_FilterSubText, value, StringComparison.Ordinal))
          return;

        _FilterSubText = value;
        OnPropertyChanged(nameof(FilterSubText));
      }
    }

    /// <summary>
    /// The caches come from UserCache.Instance and would keep calling these handlers after the view
    /// is gone unless this runs.
    /// </summary>
    public override void DisposeViewModel()
    {
      FilterItemCache.CacheChanged -= FilterItemCache_CacheChanged;
      Cache.CacheChanged -= Cache_CacheChanged;
      Cache.Failed -= Cache_Failed;
    }

    public void Update(bool loadFromCache = false)
    {
      // A refresh request is dropped while a load is already marked busy.
      if (IsBusy)
        return;

      Cache.Update(loadFromCache, true);
      UpdateStatus();
    }

    private void ExecutePullToRefresh()
    {
      // FlattenAndSetCollection clears this flag again once a grouped list has been set.
      IsPullingToRefresh = true;
      Update();
    }

    public void Poke()
    {
      Cache.Poke(true);
      UpdateStatus();
    }

    /// <summary>
    /// Splits the work orders into deadline buckets from Overdue to Future, keeps only non-empty
    /// buckets, and reverses both the items and the buckets for Desc.
    /// </summary>
    private void GroupItemsOnDeadline()
    {
      List<WorkOrderItemGroup> list = new List<WorkOrderItemGroup>();

      WorkOrderItemGroup overdue = new WorkOrderItemGroup { Name = L.T("Overdue") };
      WorkOrderItemGroup today = new WorkOrderItemGroup { Name = L.T("Today") };
      WorkOrderItemGroup tomorrow = new WorkOrderItemGroup { Name = L.T("Tomorrow") };
      WorkOrderItemGroup thisWeek = new WorkOrderItemGroup { Name = L.T("This week") };
      WorkOrderItemGroup nextWeek = new WorkOrderItemGroup { Name = L.T("Next week") };
      WorkOrderItemGroup thisMonth = new WorkOrderItemGroup { Name = L.T("This month") };
      WorkOrderItemGroup nextMonth = new WorkOrderItemGroup { Name = L.T("Next month") };
      WorkOrderItemGroup future = new WorkOrderItemGroup { Name = L.T("Future") };

      // Week numbers use this fixed culture's calendar, week rule and first weekday, so the
      // buckets do not depend on the device culture.
      var cultureInfo = new System.Globalization.CultureInfo("da-dk");
      var calendar = cultureInfo.Calendar;
      System.Globalization.CalendarWeekRule weekRule = cultureInfo.DateTimeFormat.CalendarWeekRule;
      DayOfWeek firstWeekDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
      int currentWeekNumber = calendar.GetWeekOfYear(DateTime.Today.Date, weekRule, firstWeekDay);
      int currentMonth = DateTime.Today.Month;
      int currentYear = DateTime.Today.Year;

      // An empty cache still goes through FlattenAndSetCollection, so the list is cleared and the
      // busy flags are reset.
      if (Cache.WorkOrders == null || Cache.WorkOrders.Count == 0)
      {
        FlattenAndSetCollection(list);
        return;
      }

      // Sorting ascending first leaves each bucket in date order, and each continue means an item
      // lands in the first bucket it matches.
      foreach (var item in Cache.WorkOrders.OrderBy(f => f.SortDate))
      {
        int weekNumber = calendar.GetWeekOfYear(item.SortDate.Date, weekRule, firstWeekDay);

        if (item.SortDate.Date < DateTime.Today.Date)
        {
          overdue.Add(item);
          continue;
        }
        if (item.SortDate.Date == DateTime.Today.Date)
        {
          today.Add(item);
          continue;
        }
        if (item.SortDate.Date == DateTime.Today.AddDays(1).Date)
        {
          tomorrow.Add(item);
          continue;
        }
        // Example: if today is Wednesday, an item on the coming Friday of the same week and year
        // passes the overdue, today and tomorrow checks and lands here.
        if (weekNumber - currentWeekNumber == 0 && item.SortDate.Year == currentYear)
        {
          thisWeek.Add(item);
          continue;
        }
        if (weekNumber - currentWeekNumber == 1 && item.SortDate.Year == currentYear)
        {
          nextWeek.Add(item);
          continue;
        }
        if (item.SortDate.Month - currentMonth == 0 && item.SortDate.Year == currentYear)
        {
          thisMonth.Add(item);
          continue;
        }
        if (item.SortDate.Month - currentMonth == 1 && item.SortDate.Year == currentYear)
        {
          nextMonth.Add(item);
          continue;
        }
        future.Add(item);
      }

      if (overdue.Any())
      {
        // Each bucket was filled in ascending date order, so reversing it gives descending order
        // within the bucket.
        if (SortHelper.SortDirection == SortDirection.Desc)
          overdue.Reverse();
        list.Add(overdue);
      }
      if (today.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          today.Reverse();
        list.Add(today);
      }
      if (tomorrow.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          tomorrow.Reverse();
        list.Add(tomorrow);
      }
       
      if (thisWeek.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          thisWeek.Reverse();
        list.Add(thisWeek);
      }
      if (nextWeek.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          nextWeek.Reverse();
        list.Add(nextWeek);
      }

      if (thisMonth.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          thisMonth.Reverse();
        list.Add(thisMonth);
      }
      if (nextMonth.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          nextMonth.Reverse();
        list.Add(nextMonth);
      }

      if (future.Any())
      {
        if (SortHelper.SortDirection == SortDirection.Desc)
          future.Reverse();
        list.Add(future);
      }

      // Reversing the bucket order as well makes the whole flattened list run from latest to
      // earliest.
      if (SortHelper.SortDirection == SortDirection.Desc)
        list.Reverse();

      FlattenAndSetCollection(list);
    }

    /// <summary>
    /// Groups work orders by related building and by GPS distance band, then orders all groups by
    /// their Distance value in the current direction.
    /// </summary>
    public void GroupItemsOnNearest()
    {
      var buildingDictionary = BuildingCache.Instance.GetBuildingDictionary();
      var gpsItems = new List<WorkOrderCompactItem>();
      var gpsGroup = new List<WorkOrderItemGroup>();
      var dictionary = new Dictionary<int, WorkOrderItemGroup>();

      // An item with several building IDs is added to each of those building groups, and it may
      // also appear in a GPS band.
      foreach (var item in Cache.WorkOrders ?? Enumerable.Empty<WorkOrderCompactItem>())
      {
        if (item.RelatedBuildingMasterIDs != null)
        {
          foreach (var relatedBuildingMasterId in item.RelatedBuildingMasterIDs)
          {
            if (dictionary.ContainsKey(relatedBuildingMasterId))
            {
              dictionary[relatedBuildingMasterId].Add(item);
            }
            else
            {
              var group = new WorkOrderItemGroup();
              // An ID missing from the building dictionary gets a group named after the item's
              // placement, or No placement, with distance double.MaxValue, so it sorts last
              // ascending and first descending.
              if (!buildingDictionary.ContainsKey(relatedBuildingMasterId))
              {
                group.Name = string.IsNullOrEmpty(item.Placement) ? L.T("No placement") : item.Placement + " (" + L.T("Deleted") + ")";
                group.DistanceText = "";
                group.Distance = double.MaxValue;
                group.Add(item);
                dictionary.Add(relatedBuildingMasterId, group);
                continue;
              }
              Building building = buildingDictionary[relatedBuildingMasterId];
              group.Name = building.Name;
              group.DistanceText = building.Distance;
              // Distance from the saved position to the building centre, which the later sort uses
              // to place this group among the GPS bands.
              group.Distance = BuildingCache.Instance.GetDistance(LocationHelper.SavedPosition, building.Center);
              group.Add(item);
              dictionary.Add(relatedBuildingMasterId, group);
            }
          }
        }

        // NaN or zero in either coordinate counts as having no GPS location.
        bool itemHasGPSLocation = !double.IsNaN(item.Latitude) &&
                                  (!double.IsNaN(item.Longitude) && (item.Latitude != 0.0) && (item.Longitude != 0.0));
        if (itemHasGPSLocation)
        {
          gpsItems.Add(item);
        }
      }

      gpsGroup = MergeGPS(gpsItems);

      // Building groups and GPS bands are ordered together in one list by their numeric Distance.
      gpsGroup.AddRange(dictionary.Values);

      var workOrderItemGroups = SortHelper.SortDirection == SortDirection.Asc ? gpsGroup.OrderBy(g => g.Distance).ToList()
        : gpsGroup.OrderByDescending(g => g.Distance).ToList();

      FlattenAndSetCollection(workOrderItemGroups);
    }

    /// <summary>
    /// Puts items into six fixed distance bands, whose Distance values rise from band to band so
    /// that they sort among the building groups. Each item's distance from the saved position is
    /// tested against thresholds 0.1, 0.25, 0.5, 1 and 2, which match the band labels when read as
    /// kilometres.
    /// </summary>
    private List<WorkOrderItemGroup> MergeGPS(List<WorkOrderCompactItem> groupedItems)
    {
      List<WorkOrderItemGroup> list = new List<WorkOrderItemGroup> {
        new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = "0-100 m",
          Distance = 0
        },
        new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = "100-250 m",
          Distance = 11.118957696
        },
         new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = "250-500 m",
          Distance = 27.797394240000003
        },
        new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = "500-1000 m",
          Distance = 55.594788480000005
        },
        new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = "1-2 km",
          Distance = 111.18957696000001
        },
        new WorkOrderItemGroup()
        {
          Name = L.T("Placed on GPS"),
          DistanceText = ">2 km",
          Distance = 222.37915392000002
        }
      };

      foreach (var workOrderCompactItem in groupedItems)
      {
        // Example: a computed distance of 0.3 passes only the 0.25 to 0.5 test and goes into the
        // 250-500 m band.
        var distance = FMApp.Common.Models.GeoPosition.Distance(LocationHelper.SavedPosition.Latitude, LocationHelper.SavedPosition.Longitude, workOrderCompactItem.Latitude, workOrderCompactItem.Longitude);

        if (distance < 0.1)
        {
          list[0].Add(workOrderCompactItem);
        }

        if (distance > 0.1 && distance < 0.25)
        {
          list[1].Add(workOrderCompactItem);
        }

        if (distance > 0.25 && distance < 0.5)
        {
          list[2].Add(workOrderCompactItem);
        }

        if (distance > 0.5 && distance < 1)
        {
          list[3].Add(workOrderCompactItem);
        }

        if (distance > 1 && distance < 2)
        {
          list[4].Add(workOrderCompactItem);
        }

        if (distance > 2)
        {
          list[5].Add(workOrderCompactItem);
        }
      }

      // Bands that received no items are dropped.
      return list.Where(i => i.Any()).ToList();
    }

    /// <summary>
    /// Groups work orders by related estate name, and puts items with no matching estate into a
    /// single No estate group.
    /// </summary>
    private void GroupItemsOnEstate()
    {
      Dictionary<int, MobileEstate> dictionary = UserCache.Instance.EstateCache.GetEstateDictionary();

      Dictionary<int, WorkOrderItemGroup> grouped = new Dictionary<int, WorkOrderItemGroup>();

      foreach (var item in Cache.WorkOrders ?? Enumerable.Empty<WorkOrderCompactItem>())
      {
        if (item.RelatedEstateMasterIDs != null)
        {
          foreach (int relatedEstateMasterId in item.RelatedEstateMasterIDs)
          {
            if (grouped.ContainsKey(relatedEstateMasterId))
            {
              grouped[relatedEstateMasterId].Add(item);
              continue;
            }
            // Only positive IDs found in the estate dictionary start a new group; other IDs add
            // nothing.
            if (relatedEstateMasterId > 0 && dictionary.ContainsKey(relatedEstateMasterId))
            {
              WorkOrderItemGroup group = new WorkOrderItemGroup();
              var mobileEstate = dictionary[relatedEstateMasterId];
              group.Name = mobileEstate.Name;
              group.Add(item);
              grouped.Add(relatedEstateMasterId, group);
              continue;
            }
          }
          // Skips the No estate group when any of the item's estate IDs has a group, including a
          // group created earlier for another item.
          if (item.RelatedEstateMasterIDs.Any(id => grouped.ContainsKey(id)))
            continue;
        }

        // Int32.MaxValue is the dictionary key of the No estate group.
        if (grouped.ContainsKey(Int32.MaxValue))
        {
          grouped[Int32.MaxValue].Add(item);
        }
        else
        {
          WorkOrderItemGroup group = new WorkOrderItemGroup();
          group.Name = L.T("No estate");
          group.Add(item);
          grouped.Add(Int32.MaxValue, group);
        }
      }

      // Groups are ordered by their display name, ascending or descending according to SortHelper.
      var workOrderItemGroups = SortHelper.SortDirection == SortDirection.Asc
      ? grouped.Values.OrderBy(g => g.Name).ToList()
      : grouped.Values.OrderByDescending(g => g.Name).ToList();

      FlattenAndSetCollection(workOrderItemGroups);
    }

    /// <summary>
    /// Turns the groups into one flat list where each group starts with a synthetic header row:
    /// MasterID -1, the group name as Title, the distance text in WorkOrderDate and the first
    /// item's SortDate. Empty groups get no header.
    /// </summary>
    private void FlattenAndSetCollection(List<WorkOrderItemGroup> list)
    {
      //Now flatten the collection to a single list, with headers
      List<WorkOrderCompactItem> collection = new List<WorkOrderCompactItem>();
      foreach (WorkOrderItemGroup g in list)
      {
        if (g.Count == 0)
          continue;
        //Add a header
        collection.Add(new WorkOrderCompactItem()
        {
          Title = g.Name,
          WorkOrderDate = g.DistanceText,
          SortDate = g[0].SortDate, //Assume all items with same deadline is the same date.
          MasterID = -1
        });

        //Add all the items
        foreach (var item in g)
          collection.Add(item);
      }

      // Passes the rows together with the current filter items to the base class, then clears the
      // busy and pull-to-refresh flags.
      SetCollectionFromList(collection, FilterItemCache.FilterItems);
      IsBusy = false;
      this.IsPullingToRefresh = false;
    }

    private async Task GetLocation()
    {
      await LocationHelper.Instance.GetLocation();
    }

    /// <summary>
    /// Entry point of each rebuild, called for cache events and directly after filter or sort
    /// changes with null arguments.
    /// </summary>
    private void Cache_CacheChanged(object sender, object e)
    {
      // Removing before adding keeps exactly one subscription, because this runs many times and
      // removing an absent handler does nothing.
      FilterItemCache.CacheChanged -= FilterItemCache_CacheChanged;
      FilterItemCache.CacheChanged += FilterItemCache_CacheChanged;

      if (Folder != null)
      {
        if (Cache?.WorkOrders != null)
        {
          // Sends the folder's object type and the master IDs of the loaded work orders, so that
          // filter items are fetched for those rows.
          FilterItemCache.IdAndType = new IdAndType
          {
            ObjectType = Folder.ObjectType,
            MasterIDs = Cache.WorkOrders.Select(x => x.MasterID).ToList(),
            FilterType = FilterType.WorkOrderItems
          };
        }
      }

      // Its CacheChanged event then drives FilterItemCache_CacheChanged, which builds the visible
      // list.
      FilterItemCache.Update(true);
    }

    /// <summary>
    /// async void because it is an event handler; for the GPS grouping the location is awaited
    /// first so distances use a fresh saved position.
    /// </summary>
    private async void FilterItemCache_CacheChanged(object sender, EventArgs e)
    {
      //Always update my local cache on cache change
      if (SortHelper.SelectedSortingType == FMApp.Common.Models.SortHelper.SortingType.Deadline)
      {
        GroupItemsOnDeadline();
      }
      else if (SortHelper.SelectedSortingType == FMApp.Common.Models.SortHelper.SortingType.ClosestGPS)
      {
        await GetLocation();
        GroupItemsOnNearest();
      }
      else if (SortHelper.SelectedSortingType == FMApp.Common.Models.SortHelper.SortingType.Estate)
      {
        GroupItemsOnEstate();
      }
      else {
        // Any other sorting type shows the cached work orders without group headers.
        SetCollectionFromList(Cache.WorkOrders, FilterItemCache.FilterItems);
      }

      UpdateStatus();
      // Set after UpdateStatus, so an update that has just completed always shows the list.
      ShowNoData = false;
    }

    /// <summary>
    /// A failed cache load only refreshes the status and leaves the current list in place.
    /// </summary>
    private void Cache_Failed(object sender, object e)
    {
      UpdateStatus();
    }

    /// <summary>
    /// Passes the search string and these eight filter item fields to CalbedexUtil.ContainsWords to
    /// decide whether an item is shown.
    /// </summary>
    protected override bool IncludeItem(string searchString, FilterItem item)
    {
      return CalbedexUtil.ContainsWords(searchString,
        item.Title,
        item.Status,
        item.ResponsibleUser,
        item.ResponsibleCompany,
        item.Placement,
        item.PlacementPrecision,
        item.HelpDeskDescription,
        item.HelpDeskReporter);
    }

    /// <summary>
    /// The base class orders rows by this date, the same SortDate the deadline grouping uses.
    /// </summary>
    protected override DateTime? GetOrderByDate(WorkOrderCompactItem item)
    {
      return item.SortDate;
    }

    /// <summary>
    /// Picks the empty-list text by the folder's object type, with No data for types other than
    /// Standard and HelpDeskCase.
    /// </summary>
    private void UpdateStatus()
    {
      string noDataText = L.T("No data");
      switch (Folder.ObjectType)
      {
        case CalbedexFmObjectTypeEnum.Standard:
          noDataText = L.T("No work orders");
          break;
        case CalbedexFmObjectTypeEnum.HelpDeskCase:
          noDataText = L.T("No reports");
          break;
      }

      UpdateNoDataWithDefaultBehaviour(Cache, noDataText);
    }

    /// <summary>
    /// Sets Asc without touching the saved reverse flag, so the next constructor may apply the
    /// reversal again.
    /// </summary>
    public void ResetSortOrder()
    {
      OrderDirection = SortDirection.Asc;
      UpdateSort();
    }

    #region ToggleSortOrder

    /// <summary>
    /// Any folder sort setting other than Default gives Desc.
    /// </summary>
    private SortDirection GetSortDirection()
    {
      if (Cache.Folder.SortDirection != WorkOrderFolderSortDirectionEnum.Default)
      {
        return SortDirection.Desc;
      }

      return SortDirection.Asc;
    }

    private SortDirection NegateSortOrder(SortDirection input)
    {
      if (input == SortDirection.Asc)
      {
        return SortDirection.Desc;
      }

      return SortDirection.Asc;
    }

    /// <summary>
    /// Persists the flipped flag immediately, so new list views of any folder start with the
    /// reversed direction.
    /// </summary>
    private void ToggleSortOrder()
    {
      UserConfig.Instance.ReverseSortOrder = !UserConfig.Instance.ReverseSortOrder;
      UserConfig.Instance.Save();

      OrderDirection = NegateSortOrder(OrderDirection);
    }

    #endregion ToggleSortOrder
  }

  /// <summary>
  /// A list of rows with the header data for one group; Distance is used only to order groups in
  /// the nearest grouping.
  /// </summary>
  public class WorkOrderItemGroup : List<WorkOrderCompactItem>
  {
    public string Name { get; set; }
    public string DistanceText { get; set; }
    public double Distance { get; set; }
  }
}
