/*
 * Base view model for a list that can be searched and sorted, either flat or in named groups.
 * Items takes either a sequence of ItemGroup or a flat sequence of T, and a flat copy is kept in
 * UngroupedItems. SearchedItems, the list to bind to, is rebuilt whenever the items, the search
 * text, OrderBy or OrderDirection change. Subclasses choose what is matched and what is sorted on
 * by overriding IncludeItem and the GetOrderBy methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Utilities;

namespace Common.ViewModels
{
    public abstract class ViewModelSearchable<T> : ViewModelBase
    {
        string searchString = "";

        object items;
        public virtual object Items
        {
            get { return items; }
            set
            {
                if (Equals(items, value)) return;
                items = value;
                OnPropertyChanged();
                if (value is IEnumerable<ItemGroup> groups)
                {
                    GroupItems = true;
                    // The flat copy of every group's T items goes straight into the field, and the
                    // search then runs once below.
                    ungroupedItems = new ObservableCollection<T>(groups.SelectMany(g => g.OfType<T>()));
                    OnPropertyChanged(nameof(UngroupedItems));
                    UpdateSearchedItems();
                }
                else
                {
                    GroupItems = false;
                    // A collection of T is used as it is, and another sequence of T is copied.
                    // Anything else, null included, gives an empty list. The setter then reruns
                    // the search.
                    UngroupedItems = value as ObservableCollection<T> ?? new ObservableCollection<T>(value as IEnumerable<T> ?? new T[0]);
                }
            }
        }

        ObservableCollection<T> ungroupedItems;
        public ObservableCollection<T> UngroupedItems
        {
            get { return ungroupedItems; }
            set
            {
                // There is no equality check, so every assignment reruns the current search.
                ungroupedItems = value;
                OnPropertyChanged();
                PerformSearch(searchString);
            }
        }

        object searchedItems;
        public object SearchedItems
        {
            get { return searchedItems; }
            set
            {
                searchedItems = value;
                OnPropertyChanged();
            }
        }

        bool groupItems;
        public bool GroupItems
        {
            get { return groupItems; }
            set { if (groupItems == value) return; groupItems = value; OnPropertyChanged(); }
        }

        public T DeselectableItem { get; set; }

        SortType orderBy = SortType.SortDefault;
        public SortType OrderBy
        {
            get { return orderBy; }
            set { if (orderBy == value) return; orderBy = value; OnPropertyChanged(); UpdateSort(); }
        }

        SortDirection orderDirection = SortDirection.Asc;
        public SortDirection OrderDirection
        {
            get { return orderDirection; }
            set { if (orderDirection == value) return; orderDirection = value; OnPropertyChanged(); UpdateSort(); }
        }

        public void SetCollectionFromList(IEnumerable<T> list)
        {
            Items = new ObservableCollection<T>(list ?? new T[0]);
        }

        public virtual void PerformSearch(string searchString)
        {
            // The text is kept so that later changes to the items or the sort apply it again; null
            // counts as no search.
            this.searchString = searchString ?? "";
            UpdateSearchedItems();
        }

        public void UpdateSort()
        {
            UpdateSearchedItems();
        }

        #region Search and order of an item

        protected virtual bool IncludeItem(string searchString, T item)
        {
            // By default, an item matches on the same text it is sorted by.
            return CalbedexUtil.ContainsWords(searchString, GetOrderByString(item));
        }

        protected virtual string GetOrderByString(T item) => item?.ToString();

        protected virtual int GetOrderByInteger(T item) => 0;

        protected virtual double GetOrderByDouble(T item) => 0;

        protected virtual DateTime? GetOrderByDate(T item) => null;

        protected virtual Tuple<DateTime?, int> GetOrderByDeadline(T item) => Tuple.Create<DateTime?, int>(GetOrderByDate(item), 0);

        #endregion

        void UpdateSearchedItems()
        {
            // The search is trimmed, and an empty search shows every item without calling
            // IncludeItem.
            var search = searchString.Trim();
            if (GroupItems && Items is IEnumerable<ItemGroup> groups)
            {
                var shown = new ObservableCollection<ItemGroup>();
                foreach (var group in groups)
                {
                    var matching = new ItemGroup { Name = group.Name };
                    // Filtering and sorting run per group, so sorting never moves an item into
                    // another group.
                    foreach (var item in Sort(group.OfType<T>().Where(x => search == "" || IncludeItem(search, x))))
                    {
                        matching.Add(item);
                    }
                    // While searching, groups left with no matches are dropped; without a search,
                    // empty groups stay.
                    if (matching.Count > 0 || search == "")
                    {
                        shown.Add(matching);
                    }
                }
                SearchedItems = shown;
                return;
            }

            var list = Sort((UngroupedItems ?? Enumerable.Empty<T>()).Where(x => search == "" || IncludeItem(search, x))).ToList();
            // DeselectableItem goes on top after filtering and sorting, so it shows whatever the
            // search is.
            if (DeselectableItem != null)
            {
                list.Insert(0, DeselectableItem);
            }
            SearchedItems = new ObservableCollection<T>(list);
        }

        IEnumerable<T> Sort(IEnumerable<T> input)
        {
            // Any direction other than Asc counts as descending. None, OriginalOrder, Ascending,
            // Descending and SortDeadline ignore the direction.
            bool ascending = OrderDirection == SortDirection.Asc;
            switch (OrderBy)
            {
                case SortType.None:
                case SortType.OriginalOrder:
                    return input;
                case SortType.SortAlphabetical:
                case SortType.Alphabetical:
                case SortType.nameasc:
                    // Natural order puts "Item 2" before "Item 10", where plain text order would
                    // not.
                    return ascending ? input.OrderBy(GetOrderByString, new NaturalStringComparer()) : input.OrderByDescending(GetOrderByString, new NaturalStringComparer());
                case SortType.Ascending:
                    return input.OrderBy(GetOrderByString, StringComparer.CurrentCultureIgnoreCase);
                case SortType.Descending:
                    return input.OrderByDescending(GetOrderByString, StringComparer.CurrentCultureIgnoreCase);
                case SortType.SortNumericInteger:
                case SortType.Number:
                    return ascending ? input.OrderBy(GetOrderByInteger) : input.OrderByDescending(GetOrderByInteger);
                case SortType.SortNumericDecimal:
                    return ascending ? input.OrderBy(GetOrderByDouble) : input.OrderByDescending(GetOrderByDouble);
                case SortType.SortDate:
                case SortType.Date:
                    var dated = input.Where(x => GetOrderByDate(x).HasValue);
                    var undated = input.Where(x => !GetOrderByDate(x).HasValue);
                    // Items without a date always follow the dated ones, in either direction, and
                    // keep their input order.
                    return (ascending ? dated.OrderBy(GetOrderByDate) : dated.OrderByDescending(GetOrderByDate)).Concat(undated);
                case SortType.SortDeadline:
                    // Items with a deadline date come first, earliest first. The rest follow,
                    // highest Item2 first.
                    var withDeadline = input.Where(x => GetOrderByDeadline(x).Item1.HasValue).OrderBy(x => GetOrderByDeadline(x).Item1);
                    var withoutDeadline = input.Where(x => !GetOrderByDeadline(x).Item1.HasValue).OrderByDescending(x => GetOrderByDeadline(x).Item2);
                    return withDeadline.Concat(withoutDeadline);
                default:
                    // Reached by SortDefault and by numeric values that have no name:
                    // case-insensitive text order by GetOrderByString.
                    return ascending ? input.OrderBy(GetOrderByString, StringComparer.CurrentCultureIgnoreCase) : input.OrderByDescending(GetOrderByString, StringComparer.CurrentCultureIgnoreCase);
            }
        }

        #region Status

        protected void UpdateNoDataWithDefaultBehaviour(ProgramCacheBase cache, string noDataText, string noDataDetail = "")
        {
            // Grouped lists count their flattened items, so NoData means there is no T item in any
            // group.
            NoData = UngroupedItems == null || UngroupedItems.Count == 0;
            UpdateNoData(cache, true, noDataText, noDataDetail);
        }

        protected void UpdateNoDataWithDefaultBehaviour<TAction>(Outbox<TAction> outbox, string noDataText, string noDataDetail = "") where TAction : SyncActionBase, new()
        {
            NoData = UngroupedItems == null || UngroupedItems.Count == 0;
            // This overload clears busy and reports neither loading nor failure.
            IsBusy = false;
            UpdateNoData(false, false, noDataText, noDataDetail);
        }

        #endregion
    }
}
