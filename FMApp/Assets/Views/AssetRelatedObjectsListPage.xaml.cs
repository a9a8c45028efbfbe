/*
 * Shows the work orders or agreements related to one asset in a list backed by a view model that
 * the page creates and binds. The view model is loaded once with Update(true) during construction,
 * and later appearances reload it with Update(false). Its folder type decides which report page a
 * selected item opens, search text goes to the view model, and its OKClicked event closes this
 * modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.Extensions;
using Common.Utilities;

using FMApp.PreventiveMaintenance.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using FMApp.Assets.ViewModels;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetRelatedObjectsListPage : ContentPage
    {
        public event EventHandler OKClicked;

        public AssetRelatedObjectsListViewModel ViewModel;

        public AssetRelatedObjectsListPage(FM.Service.AssetMobile asset, AssetRelatedObjectsListType type = AssetRelatedObjectsListType.History)
        {
            ViewModel = new AssetRelatedObjectsListViewModel(asset, type);
            // The page handles the view model's OK by popping itself from the modal stack.
            ViewModel.OKClicked += ViewModel_OKClicked;
            BindingContext = ViewModel;

            // Let's update synchronously the first time
            ViewModel.Update(true);

            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private void ViewModel_OKClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsyncFixed(true);
        }

        /// <summary>
        /// The handler reads WorkOrderView.SelectedItem rather than the event args. The folder type
        /// matches at most one branch, and each branch stops when nothing usable is selected.
        /// </summary>
        async void OnItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (ViewModel.FolderType == AssetRelatedObjectsListType.Recurring)
            {
                var item = WorkOrderView.SelectedItem as FM.Service.WorkOrderListItem;
                if (item == null)
                    return;

                // Recurring items open as a preventive maintenance work order built from the list
                // item's MasterID, with its Title as the identifying text.
                FM.Service.WorkOrderCompactItem workOrderItem = new FM.Service.WorkOrderCompactItem()
                {
                    MasterID = item.MasterID,
                    ObjectType = FM.Service.CalbedexFmObjectTypeEnum.PreventiveMaintenanceWorkOrder,
                    IdentificationField = item.Title
                };

                PMReportPage page = new PMReportPage(new PMReportViewModel(workOrderItem));
                await Navigation.PushAsyncFixed(page, true);

            }

            if (ViewModel.FolderType == AssetRelatedObjectsListType.ServiceAgreements)
            {
                var item = WorkOrderView.SelectedItem as FM.Service.WorkOrderListItem;
                if (item == null)
                    return;
                var page = new FMApp.Common.Views.ServiceAgreementReportPage(item.MasterID, item.Title);

                await Navigation.PushAsyncFixed(page, true);
            }

            if (WorkOrderView.SelectedItem != null
                && (ViewModel.FolderType == AssetRelatedObjectsListType.History
                || ViewModel.FolderType == AssetRelatedObjectsListType.Upcoming))
            {
                // History and Upcoming items go to the report view model as they are, with no
                // conversion.
                PMReportPage page = new PMReportPage(new PMReportViewModel(WorkOrderView.SelectedItem as FM.Service.WorkOrderListItem));
                await Navigation.PushAsyncFixed(page, true);
            }

        }

        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            this.ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar).Unfocus();
        }

        /// <summary>
        /// This stays true until the first OnAppearing, which skips the reload because the
        /// constructor has just loaded the data.
        /// </summary>
        bool justCreated = true;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!justCreated)
            {
                ViewModel.Update(false);
            }

            justCreated = false;
        }
    }
}
