/*
 * Drives a contact picker fed with three lists supplied by the caller: team members, contact
 * persons and reporters. It also offers a free-form custom contact. SelectedType decides which
 * list loads into the base class's searchable collection and sets the four Show flags so that only
 * the matching section is visible. The Custom choice leaves the collection unchanged and shows
 * entry fields that write straight into CustomMobileContactPerson. The search filter goes through
 * IncludeItem, which matches the text against company, name, description and phone number. The
 * constructor starts in team-member mode, matching the initial SelectedType and ShowTeamMembers
 * values.
 */
using Common.Caching;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public class SelectContactViewModel : ViewModelSearchable<ExtendedMobileContactPerson>
    {
        private List<ExtendedMobileContactPerson> _TeamMembers;
        public List<ExtendedMobileContactPerson> TeamMembers
        {
            get => _TeamMembers;
            set
            {
                if (Equals(_TeamMembers, value)) return;
                _TeamMembers = value;
                OnPropertyChanged(nameof(TeamMembers));
            }
        }

        private List<ExtendedMobileContactPerson> _ContactPersons;
        public List<ExtendedMobileContactPerson> ContactPersons
        {
            get => _ContactPersons;
            set
            {
                if (Equals(_ContactPersons, value)) return;
                _ContactPersons = value;
                OnPropertyChanged(nameof(ContactPersons));
            }
        }

        private List<ExtendedMobileContactPerson> _Reporters;
        public List<ExtendedMobileContactPerson> Reporters
        {
            get => _Reporters;
            set
            {
                if (Equals(_Reporters, value)) return;
                _Reporters = value;
                OnPropertyChanged(nameof(Reporters));
            }
        }

        private Building _Building;
        public Building Building
        {
            get => _Building;
            set
            {
                if (Equals(_Building, value)) return;
                _Building = value;
                OnPropertyChanged(nameof(Building));
            }
        }

        /// <summary>
        /// Starts as TeamMember, with ShowTeamMembers true, so the flags agree with the list the
        /// constructor loads. Because of the equality check, setting TeamMember again at the start
        /// changes nothing.
        /// </summary>
        private ContactTypeEnum selectedType = ContactTypeEnum.TeamMember;
        public ContactTypeEnum SelectedType
        {
            get => selectedType;
            set
            {
                if (selectedType == value) return;
                selectedType = value;
                OnPropertyChanged(nameof(SelectedType));

                // Each list branch reloads the collection from its list and leaves exactly one
                // Show flag true. Custom does not reload, so the previously loaded list stays in
                // the collection while it is hidden. Any other enum value changes only
                // SelectedType and leaves the flags as they were.
                if (value == ContactTypeEnum.TeamMember)
                {
                    SetCollectionFromList(TeamMembers);
                    ShowContactPersons = false;
                    ShowTeamMembers = true;
                    ShowReporter = false;
                    ShowCustom = false;

                }
                else if (value == ContactTypeEnum.ContactPerson)
                {
                    SetCollectionFromList(ContactPersons);
                    ShowTeamMembers = false;
                    ShowContactPersons = true;
                    ShowReporter = false;
                    ShowCustom = false;

                }
                else if (value == ContactTypeEnum.Reporter)
                {
                    SetCollectionFromList(Reporters);
                    ShowTeamMembers = false;
                    ShowContactPersons = false;
                    ShowReporter = true;
                    ShowCustom = false;

                }
                else if (value == ContactTypeEnum.Custom)
                {
                    ShowTeamMembers = false;
                    ShowContactPersons = false;
                    ShowReporter = false;
                    ShowCustom = true;

                }
            }

        }

        private bool _ShowContactPersons;
        public bool ShowContactPersons
        {
            get => _ShowContactPersons;
            set
            {
                if (_ShowContactPersons == value) return;
                _ShowContactPersons = value;
                OnPropertyChanged(nameof(ShowContactPersons));
            }
        }

        private bool _ShowCustom;
        public bool ShowCustom
        {
            get => _ShowCustom;
            set
            {
                if (_ShowCustom == value) return;
                _ShowCustom = value;
                OnPropertyChanged(nameof(ShowCustom));
            }
        }
        private bool _ShowReporter;
        public bool ShowReporter
        {
            get => _ShowReporter;
            set
            {
                if (_ShowReporter == value) return;
                _ShowReporter = value;
                OnPropertyChanged(nameof(ShowReporter));
            }
        }
        private bool _ShowTeamMembers = true;
        public bool ShowTeamMembers
        {
            get => _ShowTeamMembers;
            set
            {
                if (_ShowTeamMembers == value) return;
                _ShowTeamMembers = value;
                OnPropertyChanged(nameof(ShowTeamMembers));
            }
        }

        /// <summary>
        /// Edited in place by the Custom* properties. Replacing this public field raises no
        /// notices, so bindings keep showing the old values until each property is set again.
        /// </summary>
        public MobileContactPerson CustomMobileContactPerson = new MobileContactPerson { ContactType = ContactTypeEnum.Custom };

        public string CustomName
        {
            get => CustomMobileContactPerson?.Name;
            set
            {
                // Ordinal comparison with the current value skips notices on unchanged input. When
                // the object is null, the getter yields null and the new value is dropped; the
                // same holds for the other Custom* setters.
                if (string.Equals(CustomName, value, StringComparison.Ordinal)) return;
                if (CustomMobileContactPerson != null)
                {
                    CustomMobileContactPerson.Name = value;
                    OnPropertyChanged(nameof(CustomName));
                }
            }
        }
        public string CustomEmail
        {
            get => CustomMobileContactPerson?.Email;
            set
            {
                if (string.Equals(CustomEmail, value, StringComparison.Ordinal)) return;
                if (CustomMobileContactPerson != null)
                {
                    CustomMobileContactPerson.Email = value;
                    OnPropertyChanged(nameof(CustomEmail));
                }
            }
        }

        public string CustomPhoneNumber
        {
            get => CustomMobileContactPerson?.PhoneNumber;
            set
            {
                if (string.Equals(CustomPhoneNumber, value, StringComparison.Ordinal)) return;
                if (CustomMobileContactPerson != null)
                {
                    CustomMobileContactPerson.PhoneNumber = value;
                    OnPropertyChanged(nameof(CustomPhoneNumber));
                }
            }
        }
        public string CustomDescription
        {
            get => CustomMobileContactPerson?.Description;
            set
            {
                if (string.Equals(CustomDescription, value, StringComparison.Ordinal)) return;
                if (CustomMobileContactPerson != null)
                {
                    CustomMobileContactPerson.Description = value;
                    OnPropertyChanged(nameof(CustomDescription));
                }
            }
        }

        /// <summary>
        /// The list references are stored as given, not copied.
        /// </summary>
        public SelectContactViewModel(List<ExtendedMobileContactPerson> teamMembers, List<ExtendedMobileContactPerson> contactPersons, List<ExtendedMobileContactPerson> reporters)
        {
            PageTitle = Language.Translate("Contact");

            TeamMembers = teamMembers;
            ContactPersons = contactPersons;
            Reporters = reporters;
            // Needed because assigning TeamMembers only raises a notice and does not load the
            // searchable collection. It matches the default SelectedType.
            SetCollectionFromList(TeamMembers);
        }

        protected override bool IncludeItem(string searchString, ExtendedMobileContactPerson item)
        {
            // A null item or a null search string counts as a match.
            if (item == null || searchString == null)
                return true;
            // Each field is lowercased but the search text is not, so matching ignores case only
            // for lowercase input. For example, "ann" matches the name "Anna" but "Ann" does not.
            if (item.Company?.ToLower().Contains(searchString) == true)
                return true;

            if (item.Name.ToLower().Contains(searchString))
                return true;


            if (item.Description?.ToLower().Contains(searchString) == true)
                return true;


            if (item.PhoneNumber?.ToLower().Contains(searchString) == true)
                return true;

            return false;
        }
    }
}
