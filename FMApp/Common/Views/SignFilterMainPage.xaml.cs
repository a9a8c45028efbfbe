/*
 * Page where the user edits a SignFilter and hands it back through SignFilterSelected. A segmented
 * control chooses one of three object types and writes it into the view model's filter. A form
 * below it holds a search entry bound to the view model and a reset button. The form is rebuilt on
 * start and after every type change. The OK toolbar item and the hardware back button both raise
 * SignFilterSelected with the view model's filter, so listeners get the edited state whichever way
 * the user leaves.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Service;
using Common.ViewModels;
using Common.Models;
using Common.Controls;
using Common.Controls.Form;
using Common.Utilities;
using Common.Extensions;
using FMApp.Common.ViewModels;
using Common.Controls.Form.Entries;
using FM.Common.Helpers;

namespace FMApp.Common.Views
{
    public partial class SignFilterMainPage : ContentPage
    {
        SignFilterMainViewModel ViewModel;

        public event EventHandler<SignFilter> SignFilterSelected;

        public SignFilterMainPage(SignFilter signFilter)
        {
            // The view model is set as BindingContext before InitializeComponent, so bindings
            // declared in XAML resolve against it as soon as the controls are created.
            ViewModel = new SignFilterMainViewModel(signFilter);
            BindingContext = ViewModel;
            InitializeComponent();

            RegistrationTypeSegmentedControl.Children = new List<SegmentedControlOption>()
            {
                new SegmentedControlOption(CalbedexFmObjectTypeEnum.PreventiveMaintenance .ToString()){Text=FM.Common.Helpers.ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.PreventiveMaintenance)},
                new SegmentedControlOption(CalbedexFmObjectTypeEnum.FunctionalMeasuringPoint.ToString()){Text=FM.Common.Helpers.ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.FunctionalMeasuringPoint)},
                new SegmentedControlOption(CalbedexFmObjectTypeEnum.LightingArmatureItemType.ToString()){Text=FM.Common.Helpers.ObjectTypeHelper.GetStringForType(CalbedexFmObjectTypeEnum.LightingArmatureItemType)}

            };

            // The current type is selected before ValueChanged is subscribed, so any change event
            // raised by this assignment does not reach the handler.
            RegistrationTypeSegmentedControl.SelectedOptionID = signFilter.ObjectType.ToString();
            RegistrationTypeSegmentedControl.ValueChanged += RegistrationTypeSegmentedControl_ValueChanged;

            SetupUI();
            SetListItems();
        }

        private void SetupUI()
        {
            ToolbarItems.Add(new ToolbarItem()
            {
                Text=L.T("OK"),
                Priority=1,
                Order=ToolbarItemOrder.Primary,
                Command = new Xamarin.Forms.Command(OKHandler)
            }
            );
        }

        void SetListItems()
        {
            // The form is replaced on the UI thread through a queued call, so when this runs from
            // the constructor the items appear after the constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                MyFormView.Items = GetListItems();
            });
        }

        private List<FormSection> GetListItems()
        {
            
            return GetSignListItems();

        }

        private List<FormSection> GetSignListItems()
        {
            List<FormSection> items = new List<FormSection>();

         
            items.Add(new FormSection()
            {
                Children = new List<FormEntry>()
                {
                    new TextFormEntry(ViewModel, "SearchText"){Label=L.T("Enter search"),IsTitle=true}
                }
            });

            items.Add(new FormSection()
            {
                Children = new List<FormEntry>()
                {
                    new ButtonFormEntry(){Value=L.T("Reset filter"),TextColor=Color.Red,Clicked = ClearFilterClickHandler}
                }
            });

            return items;
        }

        private void RegistrationTypeSegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            // Option IDs are the enum names set up in the constructor; an ID that matches none of
            // the three leaves ObjectType unchanged.
            if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.PreventiveMaintenance.ToString())
                ViewModel.SignFilter.ObjectType = CalbedexFmObjectTypeEnum.PreventiveMaintenance;
            else if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.FunctionalMeasuringPoint.ToString())
                ViewModel.SignFilter.ObjectType = CalbedexFmObjectTypeEnum.FunctionalMeasuringPoint;
            else if (RegistrationTypeSegmentedControl.SelectedOptionID == CalbedexFmObjectTypeEnum.LightingArmatureItemType.ToString())
                ViewModel.SignFilter.ObjectType = CalbedexFmObjectTypeEnum.LightingArmatureItemType;

            SetListItems();
        }


        void ClearFilterClickHandler()
        {
            ViewModel.Clear();
        }

        private async void CancelHandler()
        {
            await Navigation.PopModalAsyncFixed(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // The filter is reported before base handling, so a subscriber receives it even when
            // the back press closes the page.
            SignFilterSelected?.Invoke(this, ViewModel.SignFilter);
            return base.OnBackButtonPressed();
        }

        private void OKHandler()
        {
            // This handler only raises the event and does no navigation itself.
            SignFilterSelected?.Invoke(this, ViewModel.SignFilter);
        }
    }
}
