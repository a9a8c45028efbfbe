/*
 * Backs a searchable list page of work orders or service agreements linked to one asset. The
 * constructor points the asset-related-objects cache at the asset and subscribes to its change and
 * failure events. Update, Poke and pull-to-refresh ask that cache to load, and each CacheChanged
 * copies the cached list matching FolderType into the base collection. Every load, change or
 * failure ends in UpdateStatus, which refreshes the no-data state, and DisposeViewModel must run
 * to detach the cache handlers.
 */
using System;
using System.Windows.Input;
using System.Xml.Linq;
using Common;
using Common.Utilities;
using Common.ViewModels;
using FM.Asset.Caching;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using FMApp.Assets.Views;
using Xamarin.Forms;
using Language = Common.Utilities.L;

namespace FMApp.Assets.ViewModels
{
    public class AssetRelatedObjectsListViewModel : ViewModelSearchable<WorkOrderListItem>
    {
        public event EventHandler OKClicked;

        private ICommand _okCommand;
        public ICommand OKCommand
        {
            get
            {
                return _okCommand;
            }
            private set
            {
                if (Equals(_okCommand, value))
                {
                    return;
                }
                _okCommand = value;
                OnPropertyChanged(nameof(OKCommand));
            }
        }

        private ICommand _toggleSortOrder;
        public ICommand ToggleSortOrderCommand
        {
            get
            {
                return _toggleSortOrder;
            }
            private set
            {
                if (Equals(_toggleSortOrder, value))
                {
                    return;
                }
                _toggleSortOrder = value;
                OnPropertyChanged(nameof(ToggleSortOrderCommand));
            }
        }

        private Command refreshListCommand;

        /// <summary>
        /// Created on first access and then reused; its can-execute check always returns true.
        /// </summary>
        public Command RefreshListCommand
        {
            get
            {
                return refreshListCommand ?? (refreshListCommand = new Command(ExecutePullToRefresh, () => { return true; }));
            }
        }

        private AssetRelatedObjectsFolder list;

        /// <summary>
        /// Read from UserCache.Instance on every access rather than stored in a field.
        /// </summary>
        private AssetRelatedObjectsCache Cache
        {
            get
            {
                return UserCache.Instance.AssetRelatedObjectsCache;
            }
        }

        private int AssetMasterId;
        /// <summary>
        /// Set in the constructor; it picks both the page title and the cached list that
        /// Cache_CacheChanged copies.
        /// </summary>
        public AssetRelatedObjectsListType FolderType;

        /// <summary>
        /// The default type is History, and a type outside the four handled cases leaves PageTitle
        /// unset. Setting RelatedAssetMasterId points the cache at this asset before the handlers
        /// attach. No load starts here; only the initial no-data status is shown.
        /// </summary>
        public AssetRelatedObjectsListViewModel(AssetMobile asset, AssetRelatedObjectsListType type=AssetRelatedObjectsListType.History)
        {
            switch (type)
            {
                case AssetRelatedObjectsListType.History:
                    PageTitle = Language.T("Show work order history");
                    break;
                case AssetRelatedObjectsListType.Upcoming:
                    PageTitle = Language.T("Show upcoming work orders");
                    break;
                case AssetRelatedObjectsListType.Recurring:
                    PageTitle = Language.T("Recurring work orders");
                    break;
                case AssetRelatedObjectsListType.ServiceAgreements:
                    PageTitle = Language.T("Service agreements");
                    break;
            }

            AssetMasterId = asset.MasterID;
            FolderType = type;
            RefreshCommand = new Command(() =>
            {
                Update();
            });

            ToggleSortOrderCommand = new Command(ToggleSortOrder);

            Cache.RelatedAssetMasterId = asset.MasterID;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

            OKCommand = new ClickCommand(() =>
            {
                OKClicked?.Invoke(this, EventArgs.Empty);
            });

            UpdateStatus();
        }

        void LoadRemoteFailed(Exception arg1, XElement arg2)
        {
            IsBusy = false;
        }

        /// <summary>
        /// Only Decsending maps to Acsending; every other value, Acsending included, maps to
        /// Decsending.
        /// </summary>
        private SortDirection NegateSortOrder(SortDirection input)
        {
            if (input == SortDirection.Decsending)
            {
                return SortDirection.Acsending;
            }

            return SortDirection.Decsending;
        }

        /// <summary>
        /// Flips and saves the persisted ReverseSortOrder flag before flipping OrderDirection and
        /// re-sorting, so the chosen order is kept in the user config.
        /// </summary>
        private void ToggleSortOrder()
        {
            UserConfig.Instance.ReverseSortOrder = !UserConfig.Instance.ReverseSortOrder;
            UserConfig.Instance.Save();

            OrderDirection = NegateSortOrder(OrderDirection);
            UpdateSort();
        }

        /// <summary>
        /// Without this, the cache still references the view model and keeps calling it after the
        /// page is gone.
        /// </summary>
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
        }

        /// <summary>
        /// While IsBusy is set, a request is dropped rather than queued; loadFromCache goes
        /// straight to the cache.
        /// </summary>
        public void Update(bool loadFromCache = false)
        {
            if (IsBusy)
            {
                return;
            }

            Cache.Update(loadFromCache);

            UpdateStatus();
        }

        private void ExecutePullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        /// <summary>
        /// Unlike Update, it has no IsBusy guard.
        /// </summary>
        public void Poke()
        {
            Cache.Poke();
            UpdateStatus();
        }

        /// <summary>
        /// Example: an Upcoming page takes Cache.WorkOrdersUpcoming. Any other FolderType value
        /// leaves the collection unchanged but still refreshes the status.
        /// </summary>
        private void Cache_CacheChanged(object sender, object e)
        {
            switch (FolderType)
            {
                case AssetRelatedObjectsListType.History:
                    SetCollectionFromList(Cache.WorkOrdersHistory);
                    break;
                case AssetRelatedObjectsListType.Upcoming:
                    SetCollectionFromList(Cache.WorkOrdersUpcoming);
                    break;
                case AssetRelatedObjectsListType.Recurring:
                    SetCollectionFromList(Cache.RecurringWorkOrders);
                    break;
                case AssetRelatedObjectsListType.ServiceAgreements:
                    SetCollectionFromList(Cache.ServiceAgreements);
                    break;
            }

            UpdateStatus();
        }

        private void Cache_Failed(object sender, object e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Only the item's Title is searched.
        /// </summary>
        protected override bool IncludeItem(string searchString, WorkOrderListItem item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Title);
        }

        protected override DateTime? GetOrderByDate(WorkOrderListItem item)
        {
            return item.SortDate;
        }

        private void UpdateStatus()
        {
            string defaultMessage = Language.T("No data");
            UpdateNoDataWithDefaultBehaviour(Cache, defaultMessage,"");
        }
    }
}
