using System.Collections.Generic;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    /// <summary>
    /// ViewModel for binding the list of contact persons for a Preventive Maintenance plan.
    /// </summary>
    public class ContactViewModel : ViewModelBase
    {
        private List<MobileContactPerson> _contactPersons;
        /// <summary>
        /// List of <see cref="MobileContactPerson"/> objects - the persons who can be contacted and what their roles are in regard to the PM plan.
        /// </summary>
        public List<MobileContactPerson> ContactPersons
        {
            get { return _contactPersons; }
            set
            {
                // List does not override Equals, so this compares references: assigning the same
                // instance raises no change even if its items were edited, while a new list with
                // equal items still notifies.
                if (Equals(_contactPersons, value))
                {
                    return;
                }

                _contactPersons = value;
                OnPropertyChanged(nameof(ContactPersons));
            }
        }

        /// <summary>
        /// Constructor for a <see cref="ContactViewModel"/> that takes a list of <see cref="MobileContactPerson"/> objects (contact persons regarding the PM).
        /// </summary>
        public ContactViewModel(List<MobileContactPerson> contactPersons)
        {
            // A null argument is kept as is, so the getter then returns null.
            ContactPersons = contactPersons;
            PageTitle = Language.Translate("Contact", null);
        }
    }
}
