/*
 * Searchable, pull-to-refresh list page for picking an organisation object of one type. The
 * constructor builds a SelectOrganizationViewModel from the type and the filter IDs. It binds the
 * title, search, grouping, refresh command and no-data label to that view model. Taps become
 * either ItemSelected or ItemRemoved, and DisposePage passes disposal on to the view model.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.ViewModels;
using Xamarin.Forms;

namespace FM.Common.Views
{
    public class SelectOrganizationPage : ExtendedContentPage
    {
        /// <summary>
        /// Keeps the type as it was passed in, so ItemRemoved reports WorkOrderPriority even though
        /// the view model was built with Priority.
        /// </summary>
        readonly OrganisationObjectType type;
        readonly SelectOrganizationViewModel ViewModel;

        public event EventHandler<object> ItemSelected;

        public event EventHandler<OrganisationObjectType> ItemRemoved;

        public SelectOrganizationPage(OrganisationObjectType type, int selectedMasterID, int sectionMasterID = 0, int serviceAgreementMasterID = 0,
            int buildingMasterID = 0, int priorityMasterID = 0, List<int> accountMasterIDs = null, int lotMasterID = 0)
        {
            this.type = type;
            ViewModel = new SelectOrganizationViewModel(type == OrganisationObjectType.WorkOrderPriority ? OrganisationObjectType.Priority : type,
                selectedMasterID, sectionMasterID, serviceAgreementMasterID, buildingMasterID, priorityMasterID, accountMasterIDs, lotMasterID);
            this.SetViewModel(ViewModel);
            this.SetBinding(TitleProperty, nameof(ViewModel.PageTitle));

            var search = new SearchBar { Placeholder = L.T("Search") };
            // Every keystroke reruns the view model's search with the new text.
            search.TextChanged += (sender, e) => ViewModel.PerformSearch(e.NewTextValue);

            // Group headers show each group's Name; grouping itself is switched on or off through
            // the GroupItems binding below.
            var list = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)), IsPullToRefreshEnabled = true, GroupDisplayBinding = new Binding(nameof(ItemGroup.Name)) };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(OrganisationItem.Name)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(OrganisationItem.Detail)));
            list.SetBinding(ListView.ItemsSourceProperty, nameof(ViewModel.SearchedItems));
            list.SetBinding(ListView.IsGroupingEnabledProperty, nameof(ViewModel.GroupItems));
            list.SetBinding(ListView.RefreshCommandProperty, nameof(ViewModel.UpdateCommand));
            list.ItemTapped += ItemTapped;

            var noData = new Label { HorizontalTextAlignment = TextAlignment.Center };
            noData.SetBinding(Label.TextProperty, nameof(ViewModel.NoDataText));
            noData.SetBinding(IsVisibleProperty, nameof(ViewModel.NoData));

            Content = new StackLayout { Spacing = 0, Children = { search, noData, list } };
        }

        void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (OrganisationItem)e.Item;
            // An item with MasterID 0 is not resolved to an object; it raises ItemRemoved with the
            // page's type. Any other item is converted by the view model and sent through
            // ItemSelected.
            if (item.MasterID == 0)
            {
                ItemRemoved?.Invoke(this, type);
            }
            else
            {
                ItemSelected?.Invoke(this, ViewModel.GetObjectFromOrganisationItem(item));
            }
        }

        public override void DisposePage()
        {
            ViewModel.DisposeViewModel();
        }
    }
}
