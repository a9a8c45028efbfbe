/*
 * Keeps two lists of building contacts, contact persons and suppliers, and exposes one of them at
 * a time as the searchable collection. The constructor stores both lists and loads contact persons
 * first. Changing SelectedType swaps the collection through SetCollectionFromList and flips
 * ShowContactPersons and ShowSuppliers so the view shows the matching list. Four commands take the
 * tapped contact as their parameter and only raise a matching event, so the page that subscribes
 * carries out the call, message or work order. IncludeItem overrides the base filter used when
 * searching the current collection.
 */
using System;
using Common.Utilities;
using Common.ViewModels;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using FM.Service;
using FMApp.Common.ViewModels;
using FM.Common.Caching;
using static FMApp.Common.Views.BuildingContactPage;

namespace FMApp.Common.ViewModels
{
    public class BuildingContactViewModel : ViewModelSearchable<ExtendedMobileContactPerson>
    {
        #region Props and fields

        /// <summary>
        /// Setting this list, or Suppliers, does not refresh the displayed collection; only the
        /// constructor and a change of SelectedType call SetCollectionFromList. Object.Equals on
        /// two lists compares references, so assigning the same list instance raises no
        /// notification.
        /// </summary>
        List<ExtendedMobileContactPerson> contactPersons;
        public List<ExtendedMobileContactPerson> ContactPersons
        {
            get { return contactPersons; }
            set
            {
                if (Object.Equals(contactPersons, value))
                    return;
                contactPersons = value;
                OnPropertyChanged("ContactPersons");
            }
        }

        List<ExtendedMobileContactPerson> suppliers;
        public List<ExtendedMobileContactPerson> Suppliers
        {
            get { return suppliers; }
            set
            {
                if (Object.Equals(suppliers, value))
                    return;
                suppliers = value;
                OnPropertyChanged("Suppliers");
            }
        }
        /// <summary>
        /// Only the three-argument constructor assigns Building; with the two-list constructor it
        /// stays null.
        /// </summary>
        Building building;
        public Building Building
        {
            get { return building; }
            set
            {
                if (Object.Equals(building, value))
                    return;
                building = value;
                OnPropertyChanged("Building");
            }
        }
        ICommand addWorkOrderCommand;
        public ICommand AddWorkOrderCommand
        {
            get
            {
                return addWorkOrderCommand;
            }
            set
            {
                if (Object.Equals(addWorkOrderCommand, value))
                    return;
                addWorkOrderCommand = value;
                OnPropertyChanged("AddWorkOrderCommand");
            }

        }

        /// <summary>
        /// Raised by AddWorkOrderCommand with the tapped contact; the other three events follow the
        /// same pattern with their own commands.
        /// </summary>
        public event EventHandler<MobileContactPerson> AddWorkOrderClicked;

        //Supplier Call

        ICommand supplierCallCommand;
        public ICommand SupplierCallCommand
        {
            get
            {
                return supplierCallCommand;
            }
            set
            {
                if (Object.Equals(supplierCallCommand, value))
                    return;
                supplierCallCommand = value;
                OnPropertyChanged("SupplierCallCommand");
            }

        }

        public event EventHandler<MobileContactPerson> SupplierCallClicked;

        ICommand contactMessageCommand;
        public ICommand ContactMessageCommand
        {
            get
            {
                return contactMessageCommand;
            }
            set
            {
                if (Object.Equals(contactMessageCommand, value))
                    return;
                contactMessageCommand = value;
                OnPropertyChanged("ContactMessageCommand");
            }

        }

        public event EventHandler<MobileContactPerson> ContactMessageClicked;

        //Call related

        ICommand contactCallCommand;
        public ICommand ContactCallCommand
        {
            get
            {
                return contactCallCommand;
            }
            set
            {
                if (Object.Equals(contactCallCommand, value))
                    return;
                contactCallCommand = value;
                OnPropertyChanged("ContactCallCommand");
            }
        }

        /// <summary>
        /// Defaults to ContactPerson, which matches showContactPersons starting true, showSuppliers
        /// starting false and the constructor loading ContactPersons; change these together.
        /// </summary>
        ContactPersonType selectedType = ContactPersonType.ContactPerson;
        public ContactPersonType SelectedType
        {
            get { return selectedType; }
            set
            {
                // Because of this early return, setting the type that is already selected does not
                // reload the list, even if the underlying list property was replaced.
                if (selectedType == value)
                    return;
                selectedType = value;

                OnPropertyChanged("SelectedType");

                // Only these two values switch the collection. For example, selecting Supplier
                // loads Suppliers and sets ShowContactPersons false and ShowSuppliers true. Any
                // other value updates SelectedType but leaves the collection and both flags
                // unchanged.
                if(value == ContactPersonType.ContactPerson)
                {
                    SetCollectionFromList(ContactPersons);
                    ShowContactPersons = true;
                    ShowSuppliers = false;
                }
                else if (value == ContactPersonType.Supplier)
                {
                    SetCollectionFromList(Suppliers);
                    ShowContactPersons = false;
                    ShowSuppliers = true;
                }
            }
        }

        bool showContactPersons = true;
        public bool ShowContactPersons
        {
            get { return showContactPersons; }
            set
            {
                if (showContactPersons == value)
                    return;
                showContactPersons = value;

                OnPropertyChanged("ShowContactPersons");
            }
        }

        bool showSuppliers;
        public bool ShowSuppliers
        {
            get { return showSuppliers; }
            set
            {
                if (showSuppliers == value)
                    return;
                showSuppliers = value;

                OnPropertyChanged("ShowSuppliers");
            }
        }

        public event EventHandler<MobileContactPerson> ContactCallClicked;

        #endregion Props

        public BuildingContactViewModel(List<ExtendedMobileContactPerson> contactPersons, List<ExtendedMobileContactPerson> suppliers)
        {

            PageTitle = Language.Translate("Contact");

            // The null-conditional invoke means tapping does nothing when no page has subscribed
            // to the event.
            AddWorkOrderCommand = new Command<ExtendedMobileContactPerson>((ExtendedMobileContactPerson model) =>
            {
                AddWorkOrderClicked?.Invoke(this, model);
            });

            SupplierCallCommand = new Command<ExtendedMobileContactPerson>((ExtendedMobileContactPerson model) =>
            {
                SupplierCallClicked?.Invoke(this, model);
            });

            ContactMessageCommand = new Command<ExtendedMobileContactPerson>((ExtendedMobileContactPerson model) =>
            {
                ContactMessageClicked?.Invoke(this, model);
            });

            ContactCallCommand = new Command<ExtendedMobileContactPerson>((ExtendedMobileContactPerson model) =>
            {
                ContactCallClicked?.Invoke(this, model);
            });

            // Lists are assigned before SetCollectionFromList so the first collection shown is the
            // contact list. The SelectedType setter is not used here because the type already
            // starts as ContactPerson.
            ContactPersons = contactPersons;
            Suppliers = suppliers;

            SetCollectionFromList(ContactPersons);

        }

        /// <summary>
        /// Chains to the two-list constructor first, so commands, lists and collection already
        /// exist when Building is set.
        /// </summary>
        public BuildingContactViewModel(Building building, List<ExtendedMobileContactPerson> contactPersons, List<ExtendedMobileContactPerson> suppliers) : this(contactPersons, suppliers)
        {
            Building = building;
        }

        /// <summary>
        /// A null item or null search string keeps the item, so nothing is filtered out. Otherwise
        /// the item matches if the lowercased Company, Name, Description or PhoneNumber contains
        /// searchString. Because only the fields are lowercased, searchString is expected in lower
        /// case: "ann" matches a Name of "Anna". Null Company, Description or PhoneNumber count as
        /// no match through ?? false.
        /// </summary>
        protected override bool IncludeItem(string searchString, ExtendedMobileContactPerson item)
        {
            if (item == null || searchString == null)
                return true;

            if (item.Company?.ToLower().Contains(searchString) ?? false)
                return true;

            if (item.Name.ToLower().Contains(searchString))
                return true;

            if (item.Description?.ToLower().Contains(searchString) ?? false)
                return true;

            if (item.PhoneNumber?.ToLower().Contains(searchString) ?? false)
                return true;

            return false;
        }

    }
}
