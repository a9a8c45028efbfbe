/*
 * Shows a folder of work orders or tickets with filtering, search, item selection and creation of
 * new entries. The constructor builds the view model, binds it, hooks its events and loads data
 * with Update(true), then builds the XAML and applies any filter it was given later on the main
 * thread. Tapping the filter button opens a FilterPage, whose FilterSelected callback copies the
 * chosen filter and sort onto the view model, refreshes its cache and pops back. The justCreated
 * flag stops the first OnAppearing from reloading data the constructor has just loaded.
 */
using System;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.Views;
using FM.PreventiveMaintenance.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Common.Models;
using FMApp.Common.ViewModels;
using FMApp.Common.Views;
using FMApp.PreventiveMaintenance.ViewModels;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public partial class WorkOrderListPage : ContentPage
    {
        /// <summary>
        /// Serves as the page's BindingContext, so XAML bindings and every handler here read and
        /// write this same instance.
        /// </summary>
        public WorkOrderListViewModel ViewModel;

        private Building _building;

        /// <summary>
        /// Used to prefill new work orders and to choose ticket topics; the setter raises a change
        /// only when Equals says the value differs.
        /// </summary>
        public Building Building
        {
            get { return _building; }
            set
            {
                if (Equals(_building, value))
                {
                    return;
                }
                _building = value;
                OnPropertyChanged("Building");
            }
        }

        /// <summary>
        /// Cleared by the first OnAppearing so that only later appearances trigger
        /// ViewModel.Update(false).
        /// </summary>
        private bool justCreated = true;

        public WorkOrderListPage(WorkOrderFolder folder, Filter filter = null)
        {
            // The view model is created and bound before InitializeComponent so the XAML bindings
            // resolve against it on creation.
            ViewModel = new WorkOrderListViewModel(folder, filter);
            BindingContext = ViewModel;
            ViewModel.NewWorkOrder += NewWorkOrder_Clicked;
            ViewModel.Update(true);
            ViewModel.FilterClicked += ViewModel_FilterClicked;
            ViewModel.ClearFilterClicked += ViewModel_ClearFilterClicked;

            InitializeComponent();

            var settings = UserCache.Instance.Settings;
            // && binds tighter than ||, so the button is hidden for external users, for
            // non-work-order folders, or when neither edit permission is granted; for example a
            // work-order folder with only help desk editing allowed keeps it visible.
            if (settings.IsExternal
                || folder.ObjectType != CalbedexFmObjectTypeEnum.WorkOrder
                || !settings.AllowEditPreventiveMaintenance && !settings.AllowEditHelpDesk)
            {
                AddFAB.IsVisible = false;
            }

            if (filter != null)
            {
                // Queued to run after the constructor returns, so the initial Update(true) runs
                // first and these filter settings are applied afterwards.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.FmFilter = filter;
                    ViewModel.SetFilterAndUpdateCache(filter);
                    ViewModel.FilterSubText = "";
                    ViewModel.ResetSortOrder();
                    ViewModel.ShowFilterBar = filter.IsFiltering(false);
                    ViewModel.FilterText = FilterToString(filter);
                });
            }

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back", null));
        }

        /// <summary>
        /// Replaces the filter with a new empty Filter, hides the filter bar and reloads.
        /// </summary>
        private void ViewModel_ClearFilterClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.FmFilter = new Filter();
                ViewModel.ShowFilterBar = false;
                ViewModel.Update(true);
            });
        }

        private async void ViewModel_FilterClicked(object sender, EventArgs e)
        {
            // Without loaded filter items the filter page is not opened; the alert is shown
            // without being awaited.
            if (ViewModel.FilterItems == null || !ViewModel.FilterItems.Any())
            {
                Application.Current.MainPage.DisplayAlert(L.UT("ERROR: Filter items have not been loaded!", null), null, L.T("OK", null));
                return;
            }

            var filterPage = new FilterPage(ViewModel.FmFilter, FilterType.WorkOrders, ViewModel.Folder.Type, ViewModel.SortHelper, ViewModel.Folder.ObjectType);
            filterPage.FilterSelected += FilterSelected;
            await Navigation.PushAsyncFixed(filterPage, true);
        }

        /// <summary>
        /// Runs when the user confirms on FilterPage; the busy and refresh flags are set before the
        /// filter is applied, and the filter page is popped at the end.
        /// </summary>
        private void FilterSelected(object sender, FilterPageEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.IsBusy = true;
                ViewModel.IsPullingToRefresh = true;
                ViewModel.FmFilter = e.Filter;
                ViewModel.FilterSubText = "";
                ViewModel.ResetSortOrder();
                ViewModel.ShowFilterBar = e.Filter.IsFiltering(false);
                ViewModel.FilterText = FilterToString(e.Filter);
                // The sort order is reset above and the chosen sort helper is set before
                // SetFilterAndUpdateCache, so the refresh uses the new sort.
                ViewModel.SortHelper = e.SortHelper;
                ViewModel.SetFilterAndUpdateCache(e.Filter);
                Navigation.PopAsyncFixed(true);
            });
        }

        /// <summary>
        /// Each active part is appended with a leading space, so a non-empty result starts with a
        /// space and an empty filter gives "". For example, sections named A and B plus search text
        /// pump give " A, B containing 'pump'", with "containing" translated.
        /// </summary>
        public string FilterToString(Filter filter)
        {
            string result = "";

            if (filter.WorkOrderPriority.Any())
            {
                result = result + " " + string.Join(", ", filter.WorkOrderPriority.Select<WorkOrderPriority, string>(WorkOrderUtilities.PriorityToString).ToList());
            }

            if (filter.WorkOrderStatus.Any())
            {
                result = result + " " + string.Join(", ", filter.WorkOrderStatus.Select<WorkOrderStatusEnum, string>(WorkOrderUtilities.StatusToString).ToList());
            }

            if (filter.Sections.Any())
            {
                result = result + " " + string.Join(", ", filter.Sections.Select(x => x.Name).ToList());
            }

            if (!string.IsNullOrEmpty(filter.SearchText))
            {
                result = result + " " + L.T("containing", null) + " '" + filter.SearchText + "'";
            }

            // Due filters outside the listed cases add only a space.
            if (filter.WorkOrderDueFilter != WorkOrderDueFilterEnum.All)
            {
                switch (filter.WorkOrderDueFilter)
                {
                    case WorkOrderDueFilterEnum.Overdue:
                        result = result + " " + L.T("Overdue", null);
                        break;
                    case WorkOrderDueFilterEnum.Today:
                        result = result + " " + L.T("Today", null);
                        break;
                    case WorkOrderDueFilterEnum.Tomorrow:
                        result = result + " " + L.T("Tomorrow", null);
                        break;
                    case WorkOrderDueFilterEnum.ThisWeek:
                        result = result + " " + L.T("This week", null);
                        break;
                    case WorkOrderDueFilterEnum.ThisMonth:
                        result = result + " " + L.T("This month", null);
                        break;
                    default:
                        result += " ";
                        break;
                }
            }

            if (filter.Building != null)
            {
                result = result + " " + filter.Building.Name;
            }

            return result;
        }

        /// <summary>
        /// The text is stored in the filter too, so it survives later filter changes and appears in
        /// FilterToString.
        /// </summary>
        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.FmFilter.SearchText = args.NewTextValue;
            ViewModel.PerformSearch(args.NewTextValue);
        }

        /// <summary>
        /// Removing focus from the search bar is all this handler does; searching already happens
        /// as the text changes.
        /// </summary>
        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar).Unfocus();
        }

        /// <summary>
        /// Reads TaskView.SelectedItem, which is null when OnAppearing clears the selection, so
        /// that clearing opens nothing.
        /// </summary>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (TaskView.SelectedItem != null)
            {
                var item = TaskView.SelectedItem as WorkOrderCompactItem;
                // Items whose ObjectType is None are not opened.
                if (item != null && item.ObjectType != CalbedexFmObjectTypeEnum.None)
                {
                    var reportPage = new PMReportPage(new PMReportViewModel(item));
                    await Navigation.PushAsyncFixed(reportPage, true);
                }
            }
        }

        /// <summary>
        /// Folders of any object type other than WorkOrder or Ticket do nothing here.
        /// </summary>
        private async void NewWorkOrder_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.Folder.ObjectType == CalbedexFmObjectTypeEnum.WorkOrder)
            {
                WorkOrderMobile workOrder = RpcUtilities.GetEmptyWorkOrder();
                // With no Building set, the building ID is left as GetEmptyWorkOrder returned it.
                if (Building != null)
                {
                    workOrder.RelatedBuildingMasterID = Building.MasterID;
                }

                INavigation navigation = Navigation;
                var navigationPage = new ExtendedNavigationPage(new EditWorkOrderPage(workOrder, WorkOrderMobileAction.Create));
                navigationPage.BarTextColor = Color.White;
                await navigation.PushModalAsync(navigationPage);
            }
            else if (ViewModel.Folder.ObjectType == CalbedexFmObjectTypeEnum.Ticket)
            {
                // A ticket needs at least one topic for the building, so creation stops with an
                // alert when there are none.
                if (TopicCache.Instance.GetTopics(Building).Count == 0)
                {
                    await DisplayAlert(L.T("No topics defined", null), L.T("There are no topics defined for this building.", null), L.T("OK", null));
                    return;
                }

                INavigation navigation = Navigation;
                var navigationPage = new ExtendedNavigationPage(new EditTicketPage(Building));
                navigationPage.BarTextColor = Color.White;
                await navigation.PushModalAsync(navigationPage);
            }
        }

        /// <summary>
        /// Clears the selection each time the page appears so that tapping the same item again
        /// raises a new selection.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!justCreated)
            {
                ViewModel.Update(false);
            }
            justCreated = false;
            TaskView.SelectedItem = null;
        }
    }
}
