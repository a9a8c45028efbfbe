/*
 * Shows a building's contact persons and suppliers in two lists, with a segmented control to
 * switch between them and search bars whose text is passed to the view model's search. The view
 * model raises call, message and add-work-order events, which the page turns into tel: or sms:
 * links or a modal work order editor. Tapping a row shows an action sheet whose options depend on
 * which of the person's email and phone fields are usable. The chosen option is matched back by
 * its translated label.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using FMApp.Common.ViewModels;
using FM.Service;
using Common.Utilities;
using Common.Extensions;
using Common.Controls;
using Common.Interfaces;
using FMApp.PreventiveMaintenance.Views;
using FM.PreventiveMaintenance.Caching;

namespace FMApp.Common.Views
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class BuildingContactPage : ContentPage
	{
        public BuildingContactViewModel ViewModel;
        public enum ContactPersonType
        {
            ContactPerson,
            Supplier
        }

        public BuildingContactPage(FM.Common.Caching.Building building, List<FM.Common.Caching.ExtendedMobileContactPerson> contactPersons, List<FM.Common.Caching.ExtendedMobileContactPerson> suppliers)
        {
            // The view model is set as BindingContext before InitializeComponent, so bindings
            // created from the XAML find it already in place.
            ViewModel = new BuildingContactViewModel(building, contactPersons, suppliers);
            BindingContext = ViewModel;
            InitializeComponent();

            this.ViewModel.AddWorkOrderClicked += OnAddWorkOrderClicked;
            this.ViewModel.SupplierCallClicked += OnSupplierCallClicked;
            this.ViewModel.ContactMessageClicked += OnContactMessageClicked;
            this.ViewModel.ContactCallClicked += OnContactCallClicked;

            // Named controls such as these lists exist only after InitializeComponent, so they are
            // wired up here.
            this.ContactPersonsView.ItemSelected += ContactTapped;
            this.SuppliersView.ItemSelected += SupplerTapped;
            // Option IDs are the enum names, and the ValueChanged handler compares
            // SelectedOptionID with the ContactPerson name; any other ID is treated as Supplier.
            this.ContactPersonSegmentedControl.Children = new List<SegmentedControlOption>() {
                new SegmentedControlOption(ContactPersonType.ContactPerson.ToString()) {
                    Text = ContactPersonTypeToString(ContactPersonType.ContactPerson) },
                new SegmentedControlOption(ContactPersonType.Supplier.ToString()) {
                    Text = ContactPersonTypeToString(ContactPersonType.Supplier) }
            };
            this.ContactPersonSegmentedControl.SelectedOptionID = ViewModel.SelectedType.ToString();
            this.ContactPersonSegmentedControl.ValueChanged += ContactPersonSegmentedControl_ValueChanged;
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private void OnContactCallClicked(object sender, MobileContactPerson e)
        {
            Device.OpenUri(new Uri("tel:" + e.PhoneNumber));
        }

        private void OnContactMessageClicked(object sender, MobileContactPerson e)
        {
            Device.OpenUri(new Uri("sms:" + e.PhoneNumber));
        }

        private void OnSupplierCallClicked(object sender, MobileContactPerson e)
        {
            Device.OpenUri(new Uri("tel:" + e.PhoneNumber));
        }

        async private void OnAddWorkOrderClicked(object sender, MobileContactPerson e)
        {
            var workOrder = RpcUtilities.GetEmptyWorkOrder();
            workOrder.AssignedCompanyMasterID = e.CompanyMasterID;
            workOrder.RelatedBuildingMasterID = ViewModel.Building.MasterID;
            // The new work order is prefilled with the supplier's company and this building, then
            // opened modally in create mode.
            await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditWorkOrderPage(workOrder, WorkOrderMobileAction.Create)), true);
        }

        private void SupplerTapped(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MobileContactPerson;
            if (item != null)
                ContactPersonTapped(item, true);
        }

        void ContactTapped(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MobileContactPerson;
            if (item != null)
                ContactPersonTapped(item);
        }

        async void ContactPersonTapped(MobileContactPerson contactPerson, bool isSupplier = false)
        {
            string contact = contactPerson.Name;
            var pickerOptions = new List<string>();
            // Clearing both selections lets the same row be tapped again. It also raises
            // ItemSelected with a null item, which is why both tap handlers check for null.
            ContactPersonsView.SelectedItem = null;
            SuppliersView.SelectedItem = null;

            string action;

            // With "012 345 / 067 890", the split gives "012 345" and "067 890", and the first one
            // that passes IsPhoneNumber is written back onto the contact object. If no part
            // passes, the number becomes empty, so Call and Send SMS are not offered.
            if (!string.IsNullOrEmpty(contactPerson.PhoneNumber) && contactPerson.PhoneNumber.Contains("/") && contactPerson.PhoneNumber.Contains(" "))
            {
                var firstNumber = contactPerson.PhoneNumber.Split('/').Select(p => p.Trim()).FirstOrDefault(p => IsPhoneNumber(p));
                contactPerson.PhoneNumber = firstNumber ?? "";
            }

            if (!string.IsNullOrEmpty(contactPerson.Email))
                pickerOptions.Add(L.T("Send email"));
            if (!string.IsNullOrEmpty(contactPerson.PhoneNumber) && IsPhoneNumber(contactPerson.PhoneNumber))
            {
                pickerOptions.Add(L.T("Call"));
                pickerOptions.Add(L.T("Send SMS"));
            }
            if (isSupplier)
            {
                pickerOptions.Add(L.T("Add work order"));
            }

            // Cancel or a dismissed sheet returns a value that matches none of the labels, so
            // nothing happens.
            action = await DisplayActionSheet(contact, L.T("Cancel"), null, pickerOptions.ToArray());
            if (action == L.T("Call"))
            {
                CallPhoneNumber(contactPerson.PhoneNumber);
            }
            else if (action == L.T("Send email"))
            {
                SendMail(contactPerson.Email);
            }
            else if (action == L.T("Send SMS"))
            {
                SMSPhoneNumber(contactPerson.PhoneNumber);
            }
            else if (action == L.T("Add work order"))
            {
                // Calls the handler directly with the tapped person, without going through the
                // view model event.
                OnAddWorkOrderClicked(this, contactPerson);
            }
        }

        /// <summary>
        /// Removes plus signs, spaces and slashes, then accepts the rest only if it parses as a
        /// long. "+41 79 123" becomes "4179123" and passes, while "(012) 345" fails because the
        /// parentheses stay. An empty result or more than 19 digits also fails. Callers must pass a
        /// non-null value.
        /// </summary>
        static public bool IsPhoneNumber(string number)
        {
            number = number.Replace("+", "").Replace(" ", "").Replace("/", "");
            return long.TryParse(number, out var value);
        }

        void SendMail(string email)
        {
            Device.OpenUri(new Uri("mailto:" + email));
        }

        void SMSPhoneNumber(string phoneNumber)
        {
            Device.OpenUri(new Uri("sms:" + phoneNumber));
        }

        void CallPhoneNumber(string phoneNumber)
        {
            Device.OpenUri(new Uri("tel:" + phoneNumber));
        }

        void ContactPersonSegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            // The segment choice is stored on the view model first, so that the following search
            // is run against the newly selected list.
            this.ViewModel.SelectedType = ContactPersonSegmentedControl.SelectedOptionID == ContactPersonType.ContactPerson.ToString() ? ContactPersonType.ContactPerson : ContactPersonType.Supplier;
            // An empty search resets the filter, and both bars are cleared so the shown text
            // matches that reset.
            this.ViewModel.PerformSearch("");
            ContactPersonSearchBar.Text = "";
            SupplierSearchBar.Text = "";
        }

        void OKClicked()
        {
            Navigation.PopAsyncFixed(true);
        }

        /// <summary>
        /// These labels are shown on the segmented control; an unknown value gives an empty label.
        /// </summary>
        string ContactPersonTypeToString(ContactPersonType type)
        {
            switch (type)
            {
                case ContactPersonType.ContactPerson:
                    return L.T("Contact persons");
                case ContactPersonType.Supplier:
                    return L.T("Supplier");
                default:
                    return "";
            }
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        /// <summary>
        /// Every text change runs a new search on the view model, so the list is filtered while
        /// typing.
        /// </summary>
        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            this.ViewModel.PerformSearch(e.NewTextValue);
        }
    }
}
