/*
 * Builds the pick list for one kind of organisation record (section, user, external executor,
 * service agreement, account, project or priority) from the user's organisation cache, narrowed by
 * the building, lot, service agreement, section or accounts chosen elsewhere. The constructor
 * stores those earlier choices, subscribes to the cache's change event and calls SetData. SetData
 * fills either the flat UngroupedItems or, for users with no section, the grouped Items, then runs
 * the base class search and status update; every cache change repeats this. OrganisationItem turns
 * each cache record into a display row, and GetObjectFromOrganisationItem maps a chosen row back
 * to its cache record by MasterID. DisposeViewModel must be called to end the subscription.
 */
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using FM.Common.Caching;
using FM.Service;
using Common.Converters;
using Xamarin.Forms;
using FM.PreventiveMaintenance.Caching;

namespace FM.Common.ViewModels
{

    /// <summary>
    /// Displays the a list of organization objects to select from. Currently including Section, ExternalExecutor, SectionUser, ServiceAgreement, Account, Project, Priority
    /// </summary>
    public class SelectOrganizationViewModel : ViewModelSearchable<OrganisationItem>
    {
        /// <summary>
        /// The setter raises a change notification only when a different command instance is
        /// assigned; it is assigned once, in the constructor.
        /// </summary>
        public ICommand UpdateCommand
        {
            get => updateCommand;
            private set
            {
                if (Equals(updateCommand, value)) return;
                updateCommand = value;
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        private OrganisationObjectType type;
        private ICommand updateCommand;
        /// <summary>
        /// An ID of zero means nothing is selected. In the lists, that choice is shown as a row
        /// with MasterID 0, which is checked when selectedMasterID is 0. A selectedSectionMasterID
        /// of 0 makes the user list grouped by section, and a selectedBuildingMasterID above 0
        /// turns on the region filter for external executors.
        /// </summary>
        private int selectedMasterID, selectedSectionMasterID, selectedServiceAgreementMasterID, selectedBuildingMasterID, selectedLotMasterID, selectedPriorityMasterID;
        /// <summary>
        /// Accounts with these IDs are removed from the account list; null or empty removes
        /// nothing.
        /// </summary>
        private List<int> selectedAccountMasterIDs;

        /// <summary>
        /// Read from the singleton on every access, so each use gets whatever OrganisationCache the
        /// user cache holds at that moment.
        /// </summary>
        private OrganisationCache Cache => UserCache.Instance.OrganisationCache;

        public SelectOrganizationViewModel(OrganisationObjectType type, int selectedMasterID,
            int selectedSectionMasterID, int selectedServiceAgreementMasterID, int selectedBuildingMasterID, int selectedPriorityMasterID, List<int> selectedAccountMasterIDs, int selectedLotMasterID)
        {
            // The cache holds a reference to this view model through this handler until
            // DisposeViewModel removes it.
            Cache.CacheChanged += Cache_CacheChanged;
            this.type = type;
            this.selectedMasterID = selectedMasterID;
            this.selectedSectionMasterID = selectedSectionMasterID;
            this.selectedServiceAgreementMasterID = selectedServiceAgreementMasterID;
            this.selectedBuildingMasterID = selectedBuildingMasterID;
            this.selectedLotMasterID = selectedLotMasterID;
            this.selectedPriorityMasterID = selectedPriorityMasterID;
            this.selectedAccountMasterIDs = selectedAccountMasterIDs;

            // With no section chosen, SetSectionUserData fills Items with one group per section,
            // so grouping is switched on to match.
            if (type == OrganisationObjectType.SectionUser && selectedSectionMasterID == 0) GroupItems = true;

            // Asks the organisation cache to refresh; when it raises CacheChanged,
            // Cache_CacheChanged rebuilds the list.
            UpdateCommand = new Command(() => UserCache.Instance.OrganisationCache.Update(false, true));
            PageTitle = GetTitle();
            SetData();
        }
        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
        }

        private void Cache_CacheChanged(object sender, EventArgs e)
        {
            SetData();
        }

        /// <summary>
        /// Kinds without a case get an empty title.
        /// </summary>
        private string GetTitle()
        {
            switch (type)
            {
                case OrganisationObjectType.Section:
                    return L.T("Select section");
                case OrganisationObjectType.SectionUser:
                    return L.T("Select user");
                case OrganisationObjectType.ExternalExecutor:
                    return L.T("Select external executor");
                case OrganisationObjectType.ServiceAgreement:
                    return L.T("Select service agreement");
                case OrganisationObjectType.Account:
                    return L.T("Select account");
                case OrganisationObjectType.Project:
                    return L.T("Select project");
                case OrganisationObjectType.Priority:
                    return L.T("Select priority");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Resets the no-data flags first, so a rebuild after a cache change does not keep an
        /// earlier empty-list message. The building and lot are looked up on every call and may be
        /// null; only the Account and Project cases use them.
        /// </summary>
        private void SetData()
        {
            NoDataDetail = null;
            NoData = false;

            // Default sort order
            OrderBy = SortType.Ascending;
            var building = BuildingCache.Instance.GetBuilding(selectedBuildingMasterID);
            var lot = LotCache.Instance.GetLot(selectedLotMasterID);

            switch (type)
            {
                case OrganisationObjectType.Section:
                    // A null Sections list gives an empty list, and unlike the other kinds no
                    // "none" row is added.
                    UngroupedItems = new ObservableCollection<OrganisationItem>(Cache.Sections?.Select((x) => OrganisationItem.From(x, x.MasterID == selectedMasterID)) ?? new List<OrganisationItem>());
                    break;
                case OrganisationObjectType.SectionUser:
                    SetSectionUserData();
                    break;
                case OrganisationObjectType.ExternalExecutor:
                    // When the chosen service agreement exists in the cache, only the company
                    // named on it is offered. An unknown ID, including 0, falls through to the
                    // full executor list.
                    RPC_ServiceAgreement serviceAgreement = Cache.ServiceContracts?.FirstOrDefault(x => x.MasterID == selectedServiceAgreementMasterID);
                    if (serviceAgreement != null)
                    {
                        UngroupedItems = new ObservableCollection<OrganisationItem>(Cache.ExternalExecutors?
                            .Where(x => x.MasterID == serviceAgreement.CompanyMasterID)
                            .Select(x => OrganisationItem.From(x, x.MasterID == selectedMasterID)) ?? new List<OrganisationItem>());

                        // The agreement's company was not among the cached executors, so an
                        // explanation is shown instead of an empty list; the "none" row below is
                        // still inserted.
                        if (!UngroupedItems.Any())
                        {
                            NoData = true;
                            NoDataText = L.T("No access");
                            NoDataDetail = L.T("The company for the service agreement does not have mobile access");
                        }
                    }
                    else
                    {
                        List<RPC_Company> externalExecutors = Cache.ExternalExecutors ?? new List<RPC_Company>();

                        // Filter by building regions if building is selected
                        if (selectedBuildingMasterID > 0)
                        {
                            var regionForBuilding = BuildingCache.Instance.GetBuilding(selectedBuildingMasterID)?.RelatedRegionIDs ?? new List<int>();
                            // An executor is kept if it lists no regions or shares at least one
                            // region with the building. Example: building regions {3, 7}; an
                            // executor with {7, 9} is kept, one with {5} is dropped, one with none
                            // is kept. If the building is not in the cache, the region set is
                            // empty and only executors without regions remain.
                            externalExecutors = externalExecutors.Where((c) => c.RelatedRegionIDs == null || c.RelatedRegionIDs.Count == 0 || c.RelatedRegionIDs.Intersect(regionForBuilding).Any()).ToList();
                        }

                        UngroupedItems = new ObservableCollection<OrganisationItem>(externalExecutors.Select(x => OrganisationItem.From(x, x.MasterID == selectedMasterID)).OrderBy(s => s.Name));
                    }
                    // Inserted after the list is built, in both branches, so "none" is always the
                    // first row. GetOrderByString gives it an empty key, so it also sorts ahead of
                    // named rows in ascending order.
                    UngroupedItems.Insert(0, new OrganisationItem()
                    {
                        MasterID = 0,
                        Name = L.T("No external executor"),
                        Checked = selectedMasterID == 0
                    });
                    break;
                case OrganisationObjectType.ServiceAgreement:
                    UngroupedItems = new ObservableCollection<OrganisationItem>(Cache.ServiceContracts?.Select((x) => OrganisationItem.From(x, x.MasterID == selectedMasterID)) ?? new List<OrganisationItem>());
                    UngroupedItems.Insert(0, new OrganisationItem()
                    {
                        MasterID = 0,
                        Name = L.T("No service agreement"),
                        Checked = selectedMasterID == 0
                    });
                    break;
                case OrganisationObjectType.Account:
                    // Created empty up front so the "none" insert below has a target even when no
                    // accounts are found.
                    UngroupedItems = new ObservableCollection<OrganisationItem>();

                    var lotAccountIds = lot?.AvailableAccountMasterIds ?? new List<int>();
                    List<RPC_Account> lotAccounts = Cache.Accounts?.Where(p => lotAccountIds.Contains(p.MasterID)).ToList() ?? new List<RPC_Account>();
                    var buildingAccountIds = building?.AvailableAccountMasterIds ?? new List<int>();
                    List<RPC_Account> buildingAccounts = Cache.Accounts?.Where(a => buildingAccountIds.Contains(a.MasterID)).ToList() ?? new List<RPC_Account>();
                    var accounts = new List<RPC_Account>();
                    accounts.AddRange(lotAccounts);
                    // Lot accounts come before building accounts, and an account linked to both
                    // appears twice because AddRange does not remove duplicates.
                    accounts.AddRange(buildingAccounts);

                    if (selectedAccountMasterIDs != null && selectedAccountMasterIDs.Any())
                    {
                        // Example: already selected {4}, candidates {2, 4, 5}, result {2, 5}. This
                        // happens before the empty check, so removing every candidate shows the
                        // no-accounts message.
                        accounts = accounts.Where(a => !selectedAccountMasterIDs.Contains(a.MasterID)).ToList();
                    }

                    if (!accounts.Any())
                    {
                        NoData = true;
                        NoDataText = L.T("No accounts");
                        NoDataDetail = L.T("The selected building or lot is not related to any accounts.");
                    }
                    else
                    {
                        // A row is checked only when its ID equals selectedMasterID; it may have
                        // been removed by the filter above, leaving no row checked.
                        UngroupedItems = new ObservableCollection<OrganisationItem>(accounts.Select((x) => OrganisationItem.From(x, x.MasterID == selectedMasterID)));
                    }

                    UngroupedItems.Insert(0, new OrganisationItem()
                    {
                        MasterID = 0,
                        Name = L.T("No account"),
                        Checked = selectedMasterID == 0
                    });
                    break;
                case OrganisationObjectType.Project:
                    // Same lot-then-building merge as for accounts, with no exclusion list and
                    // with duplicates kept.
                    var projectMasterIDsLot = lot?.AvailableProjectMasterIds ?? new List<int>();
                    List<RPC_Project> lotProjects = Cache.Projects?.Where(p => projectMasterIDsLot.Contains(p.MasterID)).ToList() ?? new List<RPC_Project>();
                    var projectMasterIDs = building?.AvailableProjectMasterIds ?? new List<int>();
                    List<RPC_Project> buildingProjects = Cache.Projects?.Where(p => projectMasterIDs.Contains(p.MasterID)).ToList() ?? new List<RPC_Project>();
                    var projects = new List<RPC_Project>();
                    projects.AddRange(lotProjects);
                    projects.AddRange(buildingProjects);
                    // Reset here because this case, unlike Account, would otherwise keep the
                    // collection from an earlier build when no projects are found.
                    UngroupedItems = new ObservableCollection<OrganisationItem>();
                    if (!projects.Any())
                    {
                        NoData = true;
                        NoDataText = L.T("No projects");
                        NoDataDetail = L.T("The selected building or lot is not related to any projects.");
                    }
                    else
                    {
                        UngroupedItems = new ObservableCollection<OrganisationItem>(projects.Select(x => OrganisationItem.From(x, x.MasterID == selectedMasterID)));
                    }
                    UngroupedItems.Insert(0, new OrganisationItem()
                    {
                        MasterID = 0,
                        Name = L.T("No project"),
                        Checked = selectedMasterID == 0
                    });
                    break;
                case OrganisationObjectType.Priority:
                    // Priorities are not filtered and get no "none" row; the descending order uses
                    // the names returned by GetOrderByString.
                    UngroupedItems = new ObservableCollection<OrganisationItem>(Cache.WorkOrderPriorities.Select(x => OrganisationItem.From(x, x.MasterID == selectedMasterID)));
                    OrderBy = SortType.Descending;
                    break;
            }

            // An empty search string keeps every row, including the MasterID 0 row, because
            // IncludeItem only hides it when text is entered.
            PerformSearch("");
            SetStatusChanged();
        }

        /// <summary>
        /// This writes Items directly rather than UngroupedItems, because the grouped case needs
        /// ItemGroup entries.
        /// </summary>
        private void SetSectionUserData()
        {
            if (selectedSectionMasterID == 0)
                this.Items = GetUsersGroupedBySection();
            else
            {
                // A row is checked only if both its user ID and its section match, so the same
                // user listed under another section stays unchecked.
                var items = Cache.SectionUsers?
                    .Where(x => x.SectionID == selectedSectionMasterID)
                    .Select(x => OrganisationItem.From(x, x.MasterID == selectedMasterID && x.SectionID == selectedSectionMasterID)) ?? Enumerable.Empty<OrganisationItem>();

                this.Items = new ObservableCollection<OrganisationItem>(items);

                // items is a deferred query, so Any runs it again against the current cache
                // contents.
                if (!items.Any())
                {
                    NoData = true;
                    NoDataText = L.T("The section has no users");
                }
            }
        }

        /// <summary>
        /// Null users are skipped, and a null SectionUsers list gives no groups. Groups appear in
        /// the order their SectionID is first seen. A section missing from the cache gives its
        /// group a null name. No row is checked in this mode.
        /// </summary>
        private ObservableCollection<ItemGroup> GetUsersGroupedBySection()
        {
            var list = new List<ItemGroup>();
            var group = Cache.SectionUsers?.Where(x => x != null).GroupBy(x => x.SectionID);
            if (group == null)
                return new ObservableCollection<ItemGroup>(list);

            foreach (var g in group)
            {
                var sectionID = g.Key;
                var section = Cache.Sections?.FirstOrDefault(x => x.MasterID == sectionID);
                var entries = new ItemGroup()
                {
                    Name = section?.Name,
                };
                foreach (var x in g) entries.Add(OrganisationItem.From(x, false));
                list.Add(entries);
            }
            return new ObservableCollection<ItemGroup>(list);
        }

        /// <summary>
        /// A SectionUser is matched on both its user ID and its section ID, because one user ID can
        /// occur in several sections. The "none" row returns null unless a cache record itself has
        /// MasterID 0.
        /// </summary>
        public object GetObjectFromOrganisationItem(OrganisationItem item)
        {
            switch (type)
            {
                case OrganisationObjectType.Section:
                    return Cache.Sections.FirstOrDefault(x => x.MasterID == item.MasterID);
                case OrganisationObjectType.SectionUser:
                    return Cache.SectionUsers.FirstOrDefault(x => x.MasterID == item.MasterID && x.SectionID == item.SectionMasterID);
                case OrganisationObjectType.ExternalExecutor:
                    return Cache.ExternalExecutors.FirstOrDefault(x => x.MasterID == item.MasterID);
                case OrganisationObjectType.ServiceAgreement:
                    return Cache.ServiceContracts.FirstOrDefault(x => x.MasterID == item.MasterID);
                case OrganisationObjectType.Account:
                    return Cache.Accounts.FirstOrDefault(x => x.MasterID == item.MasterID);
                case OrganisationObjectType.Project:
                    return Cache.Projects.FirstOrDefault(x => x.MasterID == item.MasterID);
                case OrganisationObjectType.Priority:
                    return Cache.WorkOrderPriorities.FirstOrDefault(x => x.MasterID == item.MasterID);
                default:
                    return null;
            }
        }

        /// <summary>
        /// With search text, the "none" row is always hidden; every other row is matched on its
        /// name and detail.
        /// </summary>
        protected override bool IncludeItem(string searchString, OrganisationItem item)
        {
            if (!string.IsNullOrEmpty(searchString) // Always filter out the "Not used" results if there is a search string
                && item.MasterID == 0) return false;
            return searchString.ContainsWords(item.Name, item.Detail);
        }

        /// <summary>
        /// An empty key puts the "none" row before every named row in ascending order.
        /// </summary>
        protected override string GetOrderByString(OrganisationItem item)
        {
            if (item.MasterID == 0) return "";
            return item.Name;
        }
    }

    /// <summary>
    /// One selectable row. MasterID identifies the cache record it came from, and SectionMasterID
    /// is set only for section users.
    /// </summary>
    public class OrganisationItem
    {
        public int MasterID { get; set; }
        public int SectionMasterID { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; }
        public bool Checked { get; set; }
        public bool HasAnyAccess { get; set; }
        public Color Color { get; set; }
        public bool ShowColor { get; set; }

        /// <summary>
        /// Recomputed from Checked on each read, so the check mark follows whatever Checked
        /// currently holds.
        /// </summary>
        public AccessoryType Accessory => Checked ? AccessoryType.CheckMark : AccessoryType.None;

        public static OrganisationItem From(Section section, bool @checked) => new OrganisationItem()
        {
            MasterID = section.MasterID,
            Name = section.Name,
            Detail = section.Description,
            Checked = @checked,
        };

        public static OrganisationItem From(SectionUser user, bool @checked) => new OrganisationItem()
        {
            MasterID = user.MasterID,
            SectionMasterID = user.SectionID,
            Name = user.Name,
            Detail = user.Email,
            Checked = @checked
        };

        /// <summary>
        /// The CVR number is added in parentheses only when present, so a company with CVR "123"
        /// shows as "Name (123)" and one without shows just "Name".
        /// </summary>
        public static OrganisationItem From(RPC_Company ex, bool @checked) => new OrganisationItem()
        {
            MasterID = ex.MasterID,
            Name = ex.Name + (!string.IsNullOrEmpty(ex.CVR) ? $" ({ex.CVR})" : ""),
            Detail = JoinNonEmpty(ex.Disclipine, ex.Description),
            Checked = @checked,
            HasAnyAccess = ex.HasAnyAccess
        };

        /// <summary>
        /// Joins two strings with " - ", leaving out empty or null parts. Example: ("A", "B") gives
        /// "A - B", ("A", null) gives "A", (null, "B") gives "B", and two empty inputs give "".
        /// </summary>
        public static string JoinNonEmpty(string s1, string s2)
        {
            if (!string.IsNullOrEmpty(s1) &&
                !string.IsNullOrEmpty(s2))
                return s1 + " - " + s2;
            if (!string.IsNullOrEmpty(s1) &&
                string.IsNullOrEmpty(s2))
                return s1;
            if (string.IsNullOrEmpty(s1) &&
                !string.IsNullOrEmpty(s2))
                return s2;
            return "";
        }

        public static OrganisationItem From(RPC_ServiceAgreement sa, bool @checked) => new OrganisationItem()
        {
            MasterID = sa.MasterID,
            Name = sa.Name,
            Detail = sa.CompanyName,
            Checked = @checked
        };

        /// <summary>
        /// The detail line always carries the translated label, even when AccountNumber is empty.
        /// </summary>
        public static OrganisationItem From(RPC_Account account, bool @checked) => new OrganisationItem()
        {
            MasterID = account.MasterID,
            Name = account.Name,
            Detail = L.T("Account no.") + ": " + account.AccountNumber,
            Checked = @checked
        };

        public static OrganisationItem From(RPC_Project project, bool @checked) => new OrganisationItem()
        {
            MasterID = project.MasterID,
            Name = project.Name,
            Detail = project.Description,
            Checked = @checked
        };

        public static OrganisationItem From(WorkOrderPriority priority, bool @checked)
        {
            uint u;
            // The color text must be a plain unsigned decimal number; anything else, such as hex
            // with a leading '#', fails to parse. In that case u stays 0 and ShowColor is false,
            // so the unused zero color is not displayed.
            bool parsed = UInt32.TryParse(priority.Color, out u);
            return new OrganisationItem()
            {
                MasterID = priority.MasterID,
                Name = priority.Name,
                Detail = "",
                Checked = @checked,
                Color = ColorConverter.UIntToColor(u),
                ShowColor = parsed
            };
        }
    }
}
