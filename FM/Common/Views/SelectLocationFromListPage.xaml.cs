/*
 * Shows a searchable list of locations backed by SelectLocationFromListViewModel and raises
 * LocationSelected with the building and lot of the tapped row. The constructor builds the view
 * model first and, for BuildingLotAndGps, adds a Building/Lot segmented control that switches the
 * view model's type and reloads its list. Search text and the BIM toggle are passed to the view
 * model, and the back button disposes it.
 */
using System;
using System.Collections.Generic;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Common.Helpers;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Controls;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLocationFromListPage : ContentPage
    {
        #region Properties

        public SelectLocationFromListViewModel ViewModel;

        #endregion

        #region Events

        public event EventHandler<SelectedLocation> LocationSelected;

        #endregion

        #region Constructor

        public SelectLocationFromListPage(SelectLocationType type, LocationContext context, int selectedMasterID = 0)
        {
            ViewModel = new SelectLocationFromListViewModel(type, context, selectedMasterID);
            // The binding context is assigned before InitializeComponent, so the bindings created
            // from the XAML already find the view model.
            BindingContext = ViewModel;
            InitializeComponent();

            //Set up the select type switch if the type is BuildingLotAndGps; increases flexibility of this page
            if (type == SelectLocationType.BuildingLotAndGps)
            {
                ViewModel.ShowTypeSwitch = true;
                TypeSegmentedControl.Children = new List<SegmentedControlOption>
                {
                    new SegmentedControlOption(CalbedexFmObjectTypeEnum.Building.ToString()) { Text = ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.Building) },
                    new SegmentedControlOption(CalbedexFmObjectTypeEnum.Lot.ToString()) { Text = ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.Lot) },
                };
                // Building is the option selected at first, and the handler is attached only after
                // this line.
                TypeSegmentedControl.SelectedOptionID = CalbedexFmObjectTypeEnum.Building.ToString();
                TypeSegmentedControl.ValueChanged += RegistrationTypeSegmentedControl_ValueChanged;
            }
        }

        private void RegistrationTypeSegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            // Any option ID other than Building's string maps to Lot, then UpdateList reloads the
            // items for that type.
            ViewModel.SelectLocationType = TypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.Building.ToString() ?
                SelectLocationType.Building : SelectLocationType.Lot;
            ViewModel.UpdateList();
        }

        #endregion

        #region Override Methods

        protected override bool OnBackButtonPressed()
        {
            // The view model is disposed before the base handler runs the normal back navigation.
            ViewModel?.Dispose();
            return base.OnBackButtonPressed();
        }
    
        #endregion
        
        #region Actions

        //Invoke the event depending on the value selected
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // When the selection is cleared or is not a LocationListItem, listItem is null, so the
            // event still fires with both SelectedBuilding and SelectedLot null.
            var listItem = e.SelectedItem as LocationListItem;
            
            var selectedLocation = new SelectedLocation
            {
                SelectedBuilding = listItem?.Building,
                SelectedLot = listItem?.Lot
            };
            
            LocationSelected?.Invoke(this, selectedLocation);
        }
        
        //Search
        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        //Close keyboard on iOS
        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        //Get the value if the toggle is changed
        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            // The toggle's new state is copied unchanged into OnlyShowBIM.
            ViewModel.OnlyShowBIM = e.Value;
        }
        
        #endregion
    }
}
