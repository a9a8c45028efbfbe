/*
 * Lets the user pick an object type (work order, help desk entry or asset) on a segmented control,
 * then edit that type's sort and filter criteria, and finally hands them to a subscriber. All
 * state lives in one FilterViewModel, which is both the binding context of the form entries and
 * the target of every picker callback. The form is rebuilt from scratch by GetListItems whenever
 * the object type, sort order or building changes, and each type gets its own sections. Each
 * sub-selection pushes a child picker page; its callback writes the result to the view model and
 * pops back here.
 */
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.Common.Controls;
using FMApp.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.Controls;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FMApp.Common.Models;
using RalsaRo.Geometry2D;
using FM.Common.Views;

namespace FMApp.Common.Views
{
	public partial class FilterPage : ContentPage
	{
		/// <summary>
		/// Raised only by ApplyButton_Clicked, with the current filter, sort helper and object
		/// type; applying does not pop this page, so the subscriber decides what happens next.
		/// </summary>
		public event EventHandler<FilterPageEventArgs> FilterSelected; 
		/// <summary>
		/// Shared by every form entry, picker callback and button handler on this page, so anything
		/// it holds survives a rebuild of the form.
		/// </summary>
		FilterViewModel ViewModel;
		public FilterPage(Models.Filter filter, 
						  FilterType filterType, 
						  ViewContentTypeEnum folderType = ViewContentTypeEnum.All,
                          SortHelper sortHelper = null,
                          CalbedexFmObjectTypeEnum objectType = CalbedexFmObjectTypeEnum.WorkOrder)
		{
			// The view model is created and set as binding context before InitializeComponent, so
			// the XAML controls bind to it as soon as they load.
			ViewModel = new FilterViewModel(filter, filterType, sortHelper);
			ViewModel.FolderType = folderType;

            // BuildingProgress and Schedule replace whatever folderType the caller passed with
            // ScheduleAsset.
            if(filterType == FilterType.BuildingProgress ||
               filterType == FilterType.Schedule) {
				ViewModel.FolderType = ViewContentTypeEnum.ScheduleAsset;
			}

			BindingContext = ViewModel;

			InitializeComponent();

			// Option IDs are the enum names produced by ToString, and
			// RegistrationTypeSegmentedControl_ValueChanged compares SelectedOptionID against
			// those same strings.
			RegistrationTypeSegmentedControl.Children = new List<SegmentedControlOption>() {
				new SegmentedControlOption(CalbedexFmObjectTypeEnum.WorkOrder.ToString()) {
					Text = ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.WorkOrder)
				},
				new SegmentedControlOption(CalbedexFmObjectTypeEnum.HelpDeskEntry.ToString()) {
					Text = ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.HelpDeskEntry)
				},
				new SegmentedControlOption(CalbedexFmObjectTypeEnum.Asset.ToString()) {
					Text = ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.Asset)
				},
			};
			// Folds variant types onto the three offered options: for example,
			// PeriodicalInspection or OAM_HelpDeskEntry becomes HelpDeskEntry, and AssetOne
			// becomes Asset. Any other value passes through unchanged; if it is none of the three,
			// GetListItems returns an empty form.
			objectType = objectType switch
			{
				CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry or CalbedexFmObjectTypeEnum.PeriodicalInspection => CalbedexFmObjectTypeEnum.HelpDeskEntry,
				CalbedexFmObjectTypeEnum.AssetOne => CalbedexFmObjectTypeEnum.Asset,
				_ => objectType
			};
			RegistrationTypeSegmentedControl.SelectedOptionID = objectType.ToString();
			ViewModel.ObjectType = objectType;
			// Subscribed only after the initial selection is set, so that selection cannot run the
			// handler, which would call ViewModel.Clear on the freshly built filter.
			RegistrationTypeSegmentedControl.ValueChanged += RegistrationTypeSegmentedControl_ValueChanged;

			SetupUI();
			SetListItems();
		}

		void SetupUI()
		{
			NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
			NavigationPage.SetHasBackButton(this, true);
		}

		void SetListItems()
		{
			// The assignment is queued on the main thread, so when called from the constructor it
			// runs after construction returns, not inline.
			Device.BeginInvokeOnMainThread(()=>
				FormView.Items = GetListItems()
			);
		}

		/// <summary>
		/// Called from the sort entries' Clicked actions. The whole form is rebuilt because each
		/// entry's checkmark is computed only when GetListItems builds it.
		/// </summary>
		public void SetSortingType(SortHelper.SortingType type)
        {
			ViewModel.SortHelper.SelectedSortingType = type;
            Device.BeginInvokeOnMainThread(() =>
                FormView.Items = GetListItems()
            );
		}

		/// <summary>
		/// Dispatches on the view model's current object type. Every caller replaces FormView.Items
		/// wholesale with the result.
		/// </summary>
		List<FormSection> GetListItems()
		{
			switch(ViewModel.ObjectType)
			{
				case CalbedexFmObjectTypeEnum.Asset:
					return GetListItemsForAsset();
				case CalbedexFmObjectTypeEnum.WorkOrder:
					return GetListItemsForWorkOrder();
				case CalbedexFmObjectTypeEnum.HelpDeskEntry:
					return GetListItemsForHelpDeskEntry();
				default:
					return new List<FormSection>();
			}
		}

		/// <summary>
		/// For help desk entries, the sort section and the Building entry appear only when the
		/// filter type is Default. Otherwise only search and section are shown.
		/// </summary>
		List<FormSection> GetListItemsForHelpDeskEntry()
		{
			var sortSection = new FormSection() {
				Title = L.T("Sorting"),
				Children = new List<FormEntry>() {
					new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
						Label = L.UT("Reported date"),
						CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.Date ? AccessoryType.Checkmark : AccessoryType.None,
						Clicked = () => {
							SetSortingType(SortHelper.SortingType.Date);
						}
					},
					new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
						Label = L.T("Closest (GPS)"),
						CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.ClosestGPS ? AccessoryType.Checkmark : AccessoryType.None,
						Clicked = () => {
							SetSortingType(SortHelper.SortingType.ClosestGPS);
						}
					},
					new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
						Label = L.T("Estate"),
						CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.Estate ? AccessoryType.Checkmark : AccessoryType.None,
						Clicked = () => {
							SetSortingType(SortHelper.SortingType.Estate);
						}
					}	
				}
			};

			var filterSection = new FormSection() { 
				Title = L.T("Filter"),
				Children = new List<FormEntry>() { 
					new TextFormEntry(ViewModel, nameof(ViewModel.SearchText), null) { Label = L.T("Enter search"), IsTitle = true },
					new NavigateFormEntry(ViewModel, nameof(ViewModel.SectionStatus), null, null) {
						Label = L.T("Section"),
						Clicked = SelectSection
					}
				}
			};
			// Bound by the string FilterBuildingName rather than by nameof.
			if (ViewModel.FilterType == FilterType.Default)
			{
				filterSection.Children.Add(new NavigateFormEntry(ViewModel, "FilterBuildingName", null, null)
				{
					Label = L.T("Building"),
					Clicked = SelectBuilding
				});
			}
			var sectionsToAdd = new List<FormSection>();
			if (ViewModel.FilterType == FilterType.Default)
			{
				sectionsToAdd.Add(sortSection);
			}
			sectionsToAdd.Add(filterSection);
			return sectionsToAdd;
		}

		/// <summary>
		/// Assets get a single Filter section with search and disciplines only: no sorting, no
		/// building and no room.
		/// </summary>
		List<FormSection> GetListItemsForAsset()
		{
			List<FormSection> sections = new List<FormSection>();
			sections.Add(new FormSection()
			{
				Title = L.T("Filter"),
				Children = new List<FormEntry>()
				{
					new TextFormEntry(ViewModel, nameof(ViewModel.SearchText), null){Label=L.T("Enter search"), IsTitle=true},
					new NavigateFormEntry(ViewModel, nameof(ViewModel.FilterDisciplines), null, null) {
						Label = L.T("Disciplines"),
						Clicked = SelectDisciplines
					}
				}
			});
			return sections;
		}

		/// <summary>
		/// Work orders get the richest form: deadline, priority and section are always present,
		/// while status, building and room are added conditionally below.
		/// </summary>
		List<FormSection> GetListItemsForWorkOrder()
		{
			var sortSection = new FormSection() {
                Title = L.T("Sorting"),
                Children = new List<FormEntry>() {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
                        Label = L.T("Deadline date"),
                        CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.Date ? AccessoryType.Checkmark : AccessoryType.None,
                        Clicked = () => {
							SetSortingType(SortHelper.SortingType.Date);
						}
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
                        Label = L.T("Closest (GPS)"),
                        CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.ClosestGPS ? AccessoryType.Checkmark : AccessoryType.None,
                        Clicked = () => {
							SetSortingType(SortHelper.SortingType.ClosestGPS);
                        }
                    },
					new NavigateFormEntry(ViewModel, nameof(ViewModel.SortType), null, null) {
                        Label = L.T("Estate"),
						CellAccessory = ViewModel.SelectedSortingType == SortHelper.SortingType.Estate ? AccessoryType.Checkmark : AccessoryType.None,
						Clicked = () => {
							SetSortingType(SortHelper.SortingType.Estate);
                        }
                    }	
                }
            };

            var filterSection = new FormSection(){
                Title= L.T("Filter"),
                Children = new List<FormEntry>(){
                    new TextFormEntry(ViewModel, nameof(ViewModel.SearchText), null){Label=L.T("Enter search"), IsTitle=true},
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.FilterDeadline), null, null) {
						Label = L.T("Deadline filter"),
                        Clicked = SelectWorkOrderDueFilter
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.FilterPriority), null, null) {
                        Label = L.T("Priority"),
						Clicked = SelectWorkOrderPriority
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.SectionStatus), null, null) {
                        Label = L.T("Section"),
                        Clicked = SelectSection
                    }
                }
            };

			// The status entry is offered only when the view model reports at least one valid
			// status.
			if(ViewModel.GetValidStatuses().Count() > 0)
			{
				filterSection.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.FilterStatus), null, null)
				{
					Label = L.T("Status filter"),
					Clicked = SelectWorkOrderStatus
				});
			}
			if(ViewModel.FilterType == FilterType.Default){
                filterSection.Children.Add(new NavigateFormEntry(ViewModel, "FilterBuildingName", null, null){
                    Label=L.T("Building"),
                    Clicked=SelectBuilding
                });
			}
            // Room appears only once a building is set. BuildingSelected rebuilds the list, which
            // is how this entry shows up after the first building is picked.
            if (ViewModel.BuildingFilter != null)
                filterSection.Children.Add(new NavigateFormEntry(ViewModel, "FilterRoomName", null, null)
                {
                    Label=L.T("Room"),
                    Clicked = SelectRoom
                });

			var sectionsToAdd = new List<FormSection>();
			if(ViewModel.FilterType == FilterType.Default){
				sectionsToAdd.Add(sortSection);
			}
			sectionsToAdd.Add(filterSection);
			return sectionsToAdd;
		}

        /// <summary>
        /// The action sheet returns the text of the tapped button, which StringToDueFilter converts
        /// back to an enum. DueFilterToString and StringToDueFilter therefore have to round-trip
        /// every listed value.
        /// </summary>
        async void SelectWorkOrderDueFilter() {
            var dueFilterString = await DisplayActionSheet(L.T("Deadline filter"), L.T("Cancel"), "",
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.All),
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.Due_today),
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.Due_this_week),
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.Due_long_term),
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.Overdue),
                WorkOrderUtilities.DueFilterToString(WorkOrderDueFilterEnum.Upcoming)
			);
            ViewModel.DeadlineFilter = WorkOrderUtilities.StringToDueFilter(dueFilterString);
		}

		async void SelectSection(){
			// Same pattern for every picker: the current selection seeds the page, the page's
			// event delivers the result, and the handler stores it and pops.
			var page = new SelectSectionPage(ViewModel.SectionFilter);
            page.ItemsSelected += SectionsSelected;
            await Navigation.PushAsyncFixed(page);
		}

		void SectionsSelected(object sender, List<Section> sections){
			ViewModel.SectionFilter = sections;
			Navigation.PopAsyncFixed();
		}

		async void SelectWorkOrderStatus(){
			// Passes the GetValidStatuses method itself rather than its result, so the picker page
			// can call it when it needs the list.
			var page = new SelectWorkOrderStatusPage(ViewModel.StatusFilter, ViewModel.GetValidStatuses);
            page.ItemsSelected += StatusesSelected;
            await Navigation.PushAsyncFixed(page);
		}

        void StatusesSelected(object sender, List<WorkOrderStatusEnum> workOrderStatusEnums)
        {
			ViewModel.StatusFilter = workOrderStatusEnums;
			Navigation.PopAsyncFixed();
        }

		async void SelectWorkOrderPriority(){
			var page = new SelectWorkOrderPriorityPage(ViewModel.PriorityFilter);
			page.ItemsSelected += PrioritiesSelected;
			await Navigation.PushAsyncFixed(page);
		}

		void PrioritiesSelected(object sender, List<WorkOrderPriority> priorities)
        {
			ViewModel.PriorityFilter = priorities;
			Navigation.PopAsyncFixed();
        }

		async void SelectDisciplines(){
			var page = new SelectDisciplinesPage(ViewModel.DisciplineFilter);
			page.ItemsSelected += DisciplinesSelected;
            await Navigation.PushAsyncFixed(page);
		}

		void DisciplinesSelected(object sender, List<int> disciplineMasterIDs)
        {
			ViewModel.DisciplineFilter = disciplineMasterIDs;
			Navigation.PopAsyncFixed();
        }

		async void SelectBuilding()
		{
			// Uses the default value of SelectLocationType together with LocationContext.PM. Only
			// the SelectedBuilding of the result is used.
			var model = new FM.Common.Models.SelectLocationPageSettings(default(FM.Common.ViewModels.SelectLocationType), LocationContext.PM);
			var page = new SelectLocationPage(model);
			page.SelectionFinishedHandler += BuildingSelected;
			await Navigation.PushAsyncFixed(page);
		}

		void BuildingSelected(object sender, FM.Common.Views.SelectedLocation e)
		{
			// Pops first, then rebuilds the form so the Room entry reflects the new building.
			ViewModel.BuildingFilter = e.SelectedBuilding;
			Navigation.PopAsyncFixed();

			SetListItems();
		}

		async void SelectRoom()
		{
			// The Room entry only exists when a building is set, but this guard still returns
			// early if that is not the case.
			if (ViewModel?.BuildingFilter == null)
				return;
			
			// Stays 0 when no room filter is set, and is passed as the picker's default room
			// master ID. Unlike a building change, picking a room does not rebuild the form.
			int defaultRoomFilterMasteriD = 0;
			// Try to get room filter from UI context
			if (ViewModel?.RoomFilter != null)
			{
				defaultRoomFilterMasteriD = ViewModel.RoomFilter.MasterID;
			}

			var page = new SelectRoomPage(
				ViewModel.BuildingFilter.MasterID,
				defaultRoomFilterMasteriD,
				null);
			
			page.RoomSelected += Page_RoomSelected;
			await Navigation.PushAsyncFixed(page);
		}

		void Page_RoomSelected(object sender, RoomMobile e)
		{
			ViewModel.RoomFilter = e; 
			Navigation.PopAsyncFixed();
		}

		void RegistrationTypeSegmentedControl_ValueChanged(object sender, EventArgs e)
		{
			// The filter is cleared before switching types, so criteria set for one type do not
			// carry over to another. An ID matching none of the three leaves ObjectType as Clear
			// left it.
			ViewModel.Clear();
			if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.Asset.ToString())
			{
				ViewModel.ObjectType = CalbedexFmObjectTypeEnum.Asset;
			}
			else if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.WorkOrder.ToString())
			{
				ViewModel.ObjectType = CalbedexFmObjectTypeEnum.WorkOrder;
			}
			else if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.HelpDeskEntry.ToString())
			{
				ViewModel.ObjectType = CalbedexFmObjectTypeEnum.HelpDeskEntry;
			}

			// Rebuilds the form so it shows the sections of the newly chosen type.
			SetListItems();
		}

		/// <summary>
		/// Returning true marks the back press as handled, so leaving the page goes through
		/// PopAsyncFixed instead of the default back navigation.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Navigation.PopAsyncFixed();
			return true;
		}

		void ClearButton_Clicked(object sender, EventArgs e)
		{
			ViewModel.Clear();
			// Re-syncs the segmented control with whatever object type the view model holds after
			// Clear, then rebuilds the form to match.
			RegistrationTypeSegmentedControl.SelectedOptionID = ViewModel.ObjectType.ToString();
			SetListItems();
		}

		void ApplyButton_Clicked(object sender, EventArgs e)
		{
			// The filter, sort helper and object type are read from the view model at tap time.
			// Edits made afterwards are not reflected unless Apply is tapped again.
			FilterPageEventArgs args = new FilterPageEventArgs();
			args.Filter = ViewModel.Filter;
			args.SortHelper = ViewModel.SortHelper;
			args.SelectedObjectType = ViewModel.ObjectType;

			FilterSelected?.Invoke(this, args);
		}
	}
}
