/*
 * Narrows a list of view objects by a text query and an optional item filter, then sorts the
 * result and publishes it to SearchedItems. The query and filter are tested against a parallel
 * sequence of filter objects, and a view object is kept when any kept filter object matches its
 * master ID. Changing Items or Filter, or calling PerformSearch, reruns the search on a background
 * task and cancels the previous one. SetCollectionFromList loads the view objects and, optionally,
 * the filter objects, setting FilterItems before UngroupedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Models;
using Common.Utilities;
using FM.Common.Models;

namespace Common.ViewModels
{
    public abstract class ViewModelSearchableFM<ViewObject, FilterObject> : ViewModelSearchable<ViewObject>
        where FilterObject : IFilterItem
    {
        /// <summary>
        /// Token source of the most recent background search; cancelling it stops an older search
        /// from overwriting a newer result.
        /// </summary>
        private CancellationTokenSource lastCancelSource;

        /// <summary>
        /// Caller's raw query from the last PerformSearch, which may be null and is not lowercased;
        /// it is reused when Items or Filter change so the current query stays applied.
        /// </summary>
        private string lastSearchString;

        private IEnumerable<FilterObject> _FilterItems;

        private object _Items;

        private IItemFilter<FilterObject> _Filter;

        public IEnumerable<FilterObject> FilterItems
        {
            get { return _FilterItems; }
            set
            {
                if (Equals(_FilterItems, value))
                {
                    return;
                }

                _FilterItems = value;
                OnPropertyChanged(nameof(FilterItems));
            }
        }

        public override object Items
        {
            get
            {
                return this._Items;
            }
            set
            {
                if (Equals(_Items, value))
                    return;
                _Items = value;
                OnPropertyChanged(nameof(Items));
                // UpdateSearch returns false only when there is no stored query and no filter, and
                // in that case the list is rebuilt synchronously here instead.
                if (!UpdateSearch())
                {
                    var filteredList = GetFilteredAndSortedItems(FilterItems, lastSearchString);
                    this.SearchedItems = new ObservableCollection<ViewObject>(filteredList);
                }
            }
        }

        public IItemFilter<FilterObject> Filter
        {
            get { return _Filter; }
            set
            {
                if (Equals(_Filter, value))
                {
                    return;
                }

                _Filter = value;
                OnPropertyChanged(nameof(Filter));
                if (_Filter != null)
                {
                    // The filter's sort order is adopted before UpdateFilter, so the rerun search
                    // already sorts by it.
                    this.OrderBy = _Filter.GetSortOrder();
                }
                UpdateFilter();
            }
        }


        protected abstract bool IncludeItem(string searchString, FilterObject item);

        private void UpdateFilter()
        {
            PerformSearch(lastSearchString);
        }

        private bool UpdateSearch()
        {
            // A background search runs only if a non-empty query is stored or a filter is set.
            if (!string.IsNullOrEmpty(lastSearchString) || Filter != null)
            {
                PerformSearch(lastSearchString);
                return true;
            }
            return false;
        }

        public override void PerformSearch(string searchString)
        {
            // Until UngroupedItems is set there is nothing to search, and the query is not stored
            // either.
            if (this.UngroupedItems == null)
            {
                return;
            }
            lastSearchString = searchString;

            // The stored query keeps the caller's value, while the local copy is null-safe and
            // lowercased, so IncludeItem receives lowercase text.
            searchString = searchString ?? "";
            lastCancelSource?.Cancel();
            string search = searchString.ToLower();
            lastCancelSource = new CancellationTokenSource();
            var token = lastCancelSource.Token;
            // The token is also passed to Task.Run, so a search cancelled before it starts never
            // runs; faults are reported through CalbedexUtil.ReportError.
            System.Threading.Tasks.Task.Run(() =>
            {
                // With no query and no filter, the full Items collection is shown with
                // DeselectableItem first when both are available; otherwise UpdateSort decides the
                // shown list.
                if (search == "" && Filter == null)
                {
                    if(DeselectableItem != null && Items is ObservableCollection<ViewObject>)
                    {
                        var list = (Items as ObservableCollection<ViewObject>).ToList();
                        list.Insert(0,DeselectableItem);
                        this.SearchedItems = new ObservableCollection<ViewObject>(list);
                    }
                    else
                    {
                        this.UpdateSort();
                    }
                    return;
                }
                var searchedItems = new ObservableCollection<ViewObject>(this.GetFilteredAndSortedItems(FilterItems, search));
                // A newer search may have started while this one was filtering; that newer result
                // wins, so this stale one is dropped.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                this.SearchedItems = searchedItems;
            }, lastCancelSource.Token).ContinueWith(CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
        }

        private IEnumerable<ViewObject> GetFilteredAndSortedItems(IEnumerable<FilterObject> list, string search, string groupName = null)
        {
            if (list == null)
            {
                return new List<ViewObject>();
            }
            List<FilterObject> itemFilters;
            if (Filter == null)
            {
                // When a non-blank group name appears among the query's words, every filter object
                // is kept without consulting IncludeItem.
                if (!string.IsNullOrWhiteSpace(groupName) && CalbedexUtil.ContainsWords(search, new[] { groupName }))
                {
                    itemFilters = list.ToList();
                }
                else
                {
                    itemFilters = list.Where(item => search == "" || IncludeItem(search, item)).ToList();
                }
            }
            else
            {
                // With a filter set, a filter object must pass the filter and, when a query is
                // given, the subclass's IncludeItem as well.
                itemFilters = list.Where(item => Filter.IncludeItem(item) && (search == "" ||
                            this.IncludeItem(search, item))).ToList();
            }

            var masterList = new List<ViewObject>();
            // Each ungrouped item is added at most once, in its original order, even when several
            // kept filter objects match it.
            foreach (ViewObject item in this.UngroupedItems)
            {
                if (itemFilters.Any(x => x.CompareMasterID(item)))
                {
                    masterList.Add(item);
                }
            }
            // With no filter objects, nothing matched above, so every ungrouped item is added and
            // neither the query nor the filter has any effect.
            if (FilterItems == null || !FilterItems.Any())
            {
                masterList.AddRange(this.UngroupedItems);
            }

            var results = SortItems(masterList);
            // DeselectableItem is inserted after sorting, so it always stays at the top.
            if (DeselectableItem != null)
            {
                var list2 = results.ToList();
                list2.Insert(0, DeselectableItem);
                return list2;
            }
            else
            {
                return results;
            }
        }

        private IEnumerable<ViewObject> SortItems(IEnumerable<ViewObject> input)
        {
            // Any direction other than Ascending sorts descending.
            bool orderAscending = this.OrderDirection == SortDirection.Ascending;
            switch (this.OrderBy)
            {
                case SortType.SortAlphabetical:
                    // Alphabetical sorting uses NaturalStringComparer, whereas SortDefault and
                    // unknown sort types use the default string comparison.
                    return orderAscending ? input.OrderBy(this.GetOrderByString, new NaturalStringComparer()) : input.OrderByDescending(this.GetOrderByString, new NaturalStringComparer());
                case SortType.SortNumericInteger:
                    return orderAscending ? input.OrderBy(this.GetOrderByInteger) : input.OrderByDescending(this.GetOrderByInteger);
                case SortType.SortNumericDecimal:
                    return orderAscending ? input.OrderBy(this.GetOrderByDouble) : input.OrderByDescending(this.GetOrderByDouble);
                case SortType.SortDate:
                    return OrderByDate(input, orderAscending);
                case SortType.SortDefault:
                    return orderAscending ? input.OrderBy(this.GetOrderByString) : input.OrderByDescending(this.GetOrderByString);
                case SortType.SortDeadline:
                    // Deadline order ignores OrderDirection.
                    return OrderByDeadline(input);
                case SortType.None:
                    return input;
                default:
                    return orderAscending ? input.OrderBy(this.GetOrderByString) : input.OrderByDescending(this.GetOrderByString);
            }
        }

        private IEnumerable<ViewObject> OrderByDate(IEnumerable<ViewObject> searched, bool orderAscending)
        {
            if (searched == null || !searched.Any())
                return searched;
            // Items without a date follow the dated ones in either direction and keep their input
            // order. For example, dates March, none, January sorted ascending give January, March,
            // none.
            var someList = searched.Where(d => GetOrderByDate(d).HasValue);
            var nullList = searched.Where(d => !GetOrderByDate(d).HasValue);
            var orderedList = orderAscending ? someList.OrderBy(this.GetOrderByDate).ToList() : someList.OrderByDescending(this.GetOrderByDate).ToList();
            orderedList.AddRange(nullList);
            return orderedList;
        }

        private IEnumerable<ViewObject> OrderByDeadline(IEnumerable<ViewObject> searched)
        {
            if (searched == null || !searched.Any())
                return searched;
            var someList = searched.Where(d => GetOrderByDeadline(d).Item1.HasValue);
            var nullList = searched.Where(d => !GetOrderByDeadline(d).Item1.HasValue);
            // Items with a deadline come earliest first, and the rest follow sorted by the second
            // tuple value in descending order.
            var orderedList = someList.OrderBy(d => GetOrderByDeadline(d).Item1).ToList();
            orderedList.AddRange(nullList.OrderByDescending(d => GetOrderByDeadline(d).Item2));
            return orderedList;
        }

        public void SetCollectionFromList(IEnumerable<ViewObject> list, IEnumerable<FilterObject> filterList = null)
        {
            GroupItems = false;
            if (filterList != null)
            {
                // A null filterList keeps the previous FilterItems, and FilterItems is set before
                // UngroupedItems.
                FilterItems = filterList;
            }
            // A null list yields an empty collection, so the null check in PerformSearch no longer
            // blocks searching.
            UngroupedItems = list == null ?
                new ObservableCollection<ViewObject>()
                : new ObservableCollection<ViewObject>(list);
        }
    }
}
