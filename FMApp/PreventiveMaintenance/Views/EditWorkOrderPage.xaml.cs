/*
 * Builds and runs a form for creating or editing a work order around an EditWorkOrderViewModel,
 * with each form entry bound by property name to that view model. Tapping a navigating entry
 * pushes a selection page and subscribes to its result event. The handler detaches itself, writes
 * the choice into the view model or its WorkOrder, pops the page and, where the layout depends on
 * that choice, regenerates the affected section. The placement, assignment and economy sections
 * carry UIDs, so each can be swapped in place at a fixed position in EditView.Items. Send,
 * validation and error prompts arrive through view model events wired up in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using Xamarin.Forms;
using Point = RalsaRo.Geometry2D.Double2;
using FMApp.PreventiveMaintenance.ViewModels;
using Common.Controls.Form;
using FM.Common.Caching;
using FM.Common.Controls;
using FM.Common.Models;
using FM.PreventiveMaintenance.Utilities;
using System.Threading.Tasks;
using FMApp.Common.ViewModels;
using Common.Models;
using Xamarin.Forms.Xaml;
using FM.Common.Helpers;
using FMApp.Common.Views;

namespace FMApp.PreventiveMaintenance.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditWorkOrderPage : ContentPage
    {
        #region Properties

        /// <summary>
        /// UID given to the economy section; UpdateEconomyFields uses it to find and remove the
        /// section it replaces.
        /// </summary>
        private string economySectionUID = "economyUID";
        private string accountFieldUID = "accountUID";
        /// <summary>
        /// Set as UID on the expected-cost entry in both its read-only and editable forms.
        /// </summary>
        private string costFieldUID = "accountUID";
        /// <summary>
        /// UID on every layout returned by GetPlacementSection, so UpdatePlacementFields can locate
        /// the old section whichever layout it had.
        /// </summary>
        private string PlacementUID = "placementSectionUID";
        /// <summary>
        /// UID on the assignment section, used by UpdateAssignmentFields to find the section it
        /// replaces.
        /// </summary>
        private string AssignmentUID = "assignmentSectionUID";

        /// <summary>
        /// Set first in the constructor; every entry, handler and section builder reads and writes
        /// through it.
        /// </summary>
        private EditWorkOrderViewModel ViewModel;
        private NavigateFormEntry accountField;
        /// <summary>
        /// Holds the mismatch warning row created in the multi-account branch of GetEconomySection.
        /// It is reassigned on each rebuild that takes that branch and left as it was otherwise.
        /// </summary>
        private NavigateFormEntry errorFormEntry;
        /// <summary>
        /// Lets Send_Clicked raise OnCompleted and close the modal at most once, even if the view
        /// model raises SendHandler again; it is never reset.
        /// </summary>
        private bool sendClickedOnce = false;
        /// <summary>
        /// Assigned inside GetFormItems so RepetitionSelected can hide the deadline when a
        /// repeating plan is chosen and show it again for no plan.
        /// </summary>
        private DateFormEntry deadline;
        /// <summary>
        /// The economy section placed in the initial form; UpdateEconomyFields builds a local
        /// replacement and does not update this field.
        /// </summary>
        private FormSection economySection;

        /// <summary>
        /// Raised by Send_Clicked with null event args just before the modal page is popped.
        /// </summary>
        public event EventHandler OnCompleted;

        #endregion

        #region Init / Setup

        /// <summary>
        /// Converts the ticket to a work order and opens it with the CreateFromTakePhotoQR action.
        /// </summary>
        public EditWorkOrderPage(TicketMobile ticket) : this(ticket.ToWorkOrder(), WorkOrderMobileAction.CreateFromTakePhotoQR)
        {
        }

        /// <summary>
        /// Wraps the work order in a new view model; without an action argument the editor uses
        /// EditRedefinedWorkOrder.
        /// </summary>
        public EditWorkOrderPage(WorkOrderMobile workOrder, WorkOrderMobileAction action = WorkOrderMobileAction.EditRedefinedWorkOrder)
            : this(new EditWorkOrderViewModel(workOrder, action))
        {
        }

        /// <summary>
        /// Wires the view model events, loads the XAML, starts temp-folder cleanup and builds the
        /// form. HasViewInitialized is set last, after SetupUI has filled EditView.
        /// </summary>
        public EditWorkOrderPage(EditWorkOrderViewModel viewModel)
        {
            ViewModel = viewModel;
            this.SetViewModel(ViewModel);
            BindingContext = ViewModel;

            // SendHandler goes straight to Send_Clicked; the other four show alerts or the order
            // prompt.
            ViewModel.SendHandler += Send_Clicked;
            ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;
            ViewModel.AccountsErrorHandler += ViewModel_AccountErrorHandler;
            ViewModel.ShowOrderNowPopup += ViewModel_ShowOrderNowPopup;
            ViewModel.DisplayErrorHandler += ViewModel_DisplayErrorHandler;

            // SetupUI uses named XAML elements such as EditView and SendButton, so it has to run
            // after this call.
            InitializeComponent();

            // Clears the temporary document folder on a background task; the constructor does not
            // wait for it to finish.
            Task.Factory.StartNew(() =>
            {
                DocumentFileUtilities.CleanUpDocumentFileTempDirectory();
            });

            SetupUI();

            ViewModel.HasViewInitialized = true;
        }

        /// <summary>
        /// Fills the form, then adjusts the toolbar. On iOS the send button loses its icon and a
        /// left-side Cancel item is added.
        /// </summary>
        private void SetupUI()
        {
            EditView.Items = GetFormItems();

            NavigationPage.SetBackButtonTitle(this, L.T("Back"));

            if (Device.RuntimePlatform == Device.iOS)
            {
                SendButton.Icon = null;

                // The Cancel command pops the modal page directly, without going through
                // Send_Clicked, so OnCompleted is not raised.
                var cancelButton = new ToolbarItem
                {
                    Text = L.T("Cancel"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(x => this.Navigation.PopModalAsyncFixed(true))
                };

                cancelButton.SetIsLeftBarButton(true);
                this.ToolbarItems.Add(cancelButton);
            }
        }

        /// <summary>
        /// Builds the sections in this order: title/description/photos, placement, assignment,
        /// deadline, economy, the priority/type block, then any layer-field sections. With MasterID
        /// 0 a Status section is inserted at index 1. That shifts placement to 2, assignment to 3
        /// and economy to 5, and the Update methods rely on exactly these positions.
        /// </summary>
        List<FormSection> GetFormItems()
        {
            var items = new List<FormSection>
            {
                new FormSection
                {
                    // Name, description and photos form the untitled first section at index 0,
                    // which no update method replaces.
                    Children = new List<FormEntry>
                    {
                        new TextFormEntry(ViewModel, nameof(ViewModel.Name))
                        {
                            Label = L.T("Work order title"),
                            IsTitle = true
                        },
                        new global::Common.Controls.Form.Entries.TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Description))
                        {
                            Label = L.T("Description"),
                            MinimumLines = 1
                        },
                        new global::Common.Controls.Form.Entries.PhotoFormEntry(this, ViewModel, nameof(ViewModel.Photos))
                    }
                },
                GetPlacementSection(),
                GetAssignmentSection(),
                new FormSection
                {
                    Title = L.T("Deadline"),
                    Children = new List<FormEntry>
                    {
                        (deadline = new DateFormEntry(ViewModel, nameof(ViewModel.EndDate))
                        {
                            Label = L.T("Deadline"),
                            IsRequired = true
                        }),

                        new IntegerFormEntry(ViewModel, nameof(ViewModel.Duration))
                        {
                            Label = L.T("Duration")
                        }
                    }
                }
            };

            // Repetition is offered only when MasterID is zero or below and there are no related
            // help desk master IDs. It is appended to the deadline section, which is items.Last()
            // at this point.
            if (ViewModel.WorkOrder.MasterID <= 0 && ViewModel.WorkOrder.RelatedHelpDeskMasterIDs == null)
            {
                items.Last().Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.PreventivePlanText))
                {
                    Label = L.T("Repetition"),
                    Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                    Clicked = Repetition_Tapped

                });
            }

            // Kept in the field as well as added to the list.
            economySection = GetEconomySection();
            items.Add(economySection);

            var priority = new NavigateFormEntry(ViewModel, nameof(ViewModel.PriorityName))
            {
                Label = L.T("Priority"),
                Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                Clicked = Priority_Tapped
            };

            // Receives the enum type so the entry can offer WorkOrderTypeEnum values.
            var workOrderType = new EnumFormEntry(ViewModel, nameof(ViewModel.WorkOrderType), typeof(WorkOrderTypeEnum))
            {
                Label = L.T("Work order type")
            };

            var isRegulatory = new BoolFormEntry(ViewModel, nameof(ViewModel.IsRegulatory))
            {
                Label = L.T("Regulatory")
            };

            var isWarrantyBased = new BoolFormEntry(ViewModel, nameof(ViewModel.IsWarrantyBased))
            {
                Label = L.T("Warranty maintaining")
            };

            items.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    priority,
                    workOrderType,
                    isRegulatory,
                    isWarrantyBased
                }
            });

            // Only for MasterID exactly 0. Inserting at index 1 moves every later section down by
            // one, which the index choices in UpdatePlacementFields, UpdateAssignmentFields and
            // UpdateEconomyFields follow.
            if (ViewModel.WorkOrder?.MasterID == 0)
            {
                items.Insert(1, new FormSection
                {
                    Title = L.T("Status"),
                    Children = new List<FormEntry>
                    {
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.StatusName))
                        {
                            Label = L.T("Status"),
                            Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                            Clicked = Status_Tapped
                        }
                    }
                });
            }

            // Layer-field sections are added after the status insertion and always last, so they
            // do not disturb the fixed indexes used by the update methods.
            if (!(ViewModel.WorkOrder is null))
            {
                LayerFieldFormViewHelper layerFieldHelper = new LayerFieldFormViewHelper(ViewModel.WorkOrder.WorkOrderLayerData, Navigation);
                items.AddRange(layerFieldHelper.GetFormSections(ViewModel.LayerFields));
            }

            return items;
        }

        /// <summary>
        /// Builds the economy section from current view model and cache state; it runs at startup
        /// and on every UpdateEconomyFields call. Which account rows appear depends on
        /// MultiAccountLimit, the number of accounts on the work order, IncludeInvoices, cached
        /// accounts and whether cost item rows exist.
        /// </summary>
        FormSection GetEconomySection()
        {
            FormSection economySection = new FormSection
            {
                Title = L.T("Economy"),
                UID = economySectionUID,
                Children = new List<FormEntry>()
            };

            // With cost item rows the expected cost is read-only text from ExpectedCostString;
            // otherwise it is an editable number that selects all on focus.
            if (ViewModel.WorkOrder.HasCostItemRows)
            {
                economySection.Children.Add(new LabelFormEntry(ViewModel, nameof(ViewModel.ExpectedCostString))
                {
                    UID = costFieldUID,
                    Label = L.T("Expected costs")
                });
            }
            else
            {
                economySection.Children.Add(new FloatFormEntry(ViewModel, nameof(ViewModel.ExpectedCost))
                {
                    UID = costFieldUID,
                    Label = L.T("Expected costs"),
                    SelectAllOnFocus = true
                });
            }

            // Null when the work order has no account list, in which case the next line yields an
            // empty name.
            var accountMasterIDs = ViewModel.WorkOrder.Accounts?.Select(a => a.AccountMasterID).ToList();
            var accounts = UserCache.Instance.OrganisationCache.GetAccounts(accountMasterIDs);
            // Each account gives its name and number with no separator, and accounts are joined
            // with ", ". For example, name "Rent" with number 10 and name "Heat" with number 20
            // give "Rent10, Heat20". The Count > 0 checks keep Aggregate from running on an empty
            // sequence.
            ViewModel.MultiAccountName = ViewModel.WorkOrder.Accounts?.Count > 0 && accounts?.Count > 0 ? accounts.Select(a => $"{a.Name}{a.AccountNumber}").ToList().Aggregate((a, b) => a + ", " + b) : "";

            // Single-account layout: taken when the limit is 1 or the work order has at most one
            // account. With a null Accounts list the count comparison is false, so only a limit of
            // 1 leads here.
            if (UserCache.Instance.Settings.MultiAccountLimit == 1 || ViewModel.WorkOrder.Accounts?.Count <= 1)
            {
                // Without IncludeInvoices this branch adds no account rows at all.
                if (UserCache.Instance.Settings.IncludeInvoices)
                {
                    if (UserCache.Instance.OrganisationCache.Accounts?.Count > 0)
                    {
                        // Cost item rows make the account read-only; otherwise tapping opens the
                        // single-account picker through Account_Tapped.
                        if (ViewModel.WorkOrder.HasCostItemRows)
                        {
                            economySection.Children.Add(new LabelFormEntry(ViewModel, nameof(ViewModel.MultiAccountName))
                            {
                                Label = L.T("Account")
                            });
                        }
                        else
                        {
                            economySection.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.MultiAccountName), "IsAccountRequired")
                            {
                                Label = L.T("Account"),
                                Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                                Clicked = Account_Tapped,
                                IsRequired = ViewModel.IsAccountRequired
                            });
                        }
                    }

                    // The cost item note follows the account row whenever cost item rows exist,
                    // even when no accounts are cached.
                    if (ViewModel.WorkOrder.HasCostItemRows)
                    {
                        economySection.Children.Add(new LabelFormEntry(ViewModel, nameof(ViewModel.CostItemNote)));
                    }

                    // An Add account row appears while the work order has fewer accounts than the
                    // limit. For example, limit 3 with one account shows it, and limit 3 with
                    // three accounts hides it. A null account list also hides it, because the
                    // comparison is then false.
                    if (UserCache.Instance.Settings.MultiAccountLimit > 1 && UserCache.Instance.OrganisationCache.Accounts?.Count > 0)
                    {
                        if (ViewModel.WorkOrder.Accounts?.Count < UserCache.Instance.Settings.MultiAccountLimit)
                        {
                            // Tapping runs AddMultiAccount_Tapped, which seeds the first account's
                            // amount before opening the multi-account page.
                            var add = new NavigateFormEntry(ViewModel, "")
                            {
                                Label = Language.Translate("Add account"),
                                CellAccessory = global::Common.Extensions.AccessoryType.DetailButton,
                                Clicked = AddMultiAccount_Tapped,
                                Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                                ImageTintColor = CalbedexUtil.CalbedexGreenColor,
                                LabelColor = CalbedexUtil.CalbedexGreenColor
                            };

                            economySection.Children.Add(add);
                        }
                    }
                }
            }
            else
            {
                // Multi-account layout: limit above 1 and more than one account on the work order.
                if (UserCache.Instance.OrganisationCache.Accounts?.Count > 0)
                {
                    if (ViewModel.WorkOrder.HasCostItemRows)
                    {
                        economySection.Children.Add(new LabelFormEntry(ViewModel, nameof(ViewModel.MultiAccountName))
                        {
                            Label = L.T("Account")
                        });
                    }
                    else
                    {
                        economySection.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.MultiAccountName), "IsAccountRequired")
                        {
                            Label = L.T("Accounts"),
                            Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                            Clicked = MultiAccounts_Tapped,
                            IsRequired = ViewModel.IsAccountRequired
                        });

                        // Total of the account amounts, 0 when there is no list.
                        var sum = ViewModel.WorkOrder.Accounts?.Sum(a => a.Amount) ?? 0;

                        // Visible when an expected cost exists and differs from the sum by more
                        // than 0.000001. For example, cost 100 with amounts 60 and 30 leaves 10,
                        // so the row shows. Tapping shows the mismatch alert, which then rebuilds
                        // this section.
                        errorFormEntry = new NavigateFormEntry(ViewModel, "")
                        {
                            Label = Language.Translate("Expected price does not match the amount defined for the accounts."),
                            CellAccessory = global::Common.Extensions.AccessoryType.DetailButton,
                            LabelColor = CalbedexUtil.ErrorColor,
                            Visible = ViewModel.ExpectedCost != null ? (Math.Abs(sum - ViewModel.ExpectedCost.Value) > 0.000001) : false,
                            Clicked = () => ViewModel_AccountErrorHandler(null, EventArgs.Empty)
                        };

                        economySection.Children.Add(errorFormEntry);
                    }
                }

                if (ViewModel.WorkOrder.HasCostItemRows)
                {
                    economySection.Children.Add(new LabelFormEntry(ViewModel, nameof(ViewModel.CostItemNote)));
                }
            }

            // The project row depends only on the project setting and cached projects, whichever
            // account branch ran above.
            if (UserCache.Instance.Settings.UseProjectForBudgetAndInvoice)
            {
                if (UserCache.Instance.OrganisationCache.Projects?.Count > 0)
                {
                    economySection.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.ProjectName), "IsProjectRequired")
                    {
                        Label = L.T("Project"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Project_Tapped,
                        IsRequired = ViewModel.IsProjectRequired
                    });
                }
            }

            return economySection;
        }

        #endregion

        #region Account

        /// <summary>
        /// Opens the single-account picker with the first account preselected (0 when none),
        /// filtered by building, lot and the IDs already on the work order. The choice comes back
        /// through OrganisationItemSelected. Accounts must be non-null here because the loop reads
        /// it directly.
        /// </summary>
        private void Account_Tapped()
        {
            var accountMasterIDs = new List<int>();
            foreach (var item in ViewModel.WorkOrder.Accounts)
            {
                accountMasterIDs.Add(item.AccountMasterID);
            }

            var type = OrganisationObjectType.Account;
            var selectedItem = ViewModel.WorkOrder.Accounts?.FirstOrDefault()?.AccountMasterID;
            var page = new SelectOrganizationPage(type, selectedItem ?? 0, buildingMasterID: ViewModel.Building?.MasterID ?? 0, accountMasterIDs: accountMasterIDs, lotMasterID: ViewModel.WorkOrder.RelatedLotMasterID);
            OpenOrganisationPage(page);
        }

        /// <summary>
        /// Passes the current accounts, expected cost and building to the multi-account page; the
        /// result arrives in AccountsSelected.
        /// </summary>
        public async void MultiAccounts_Tapped()
        {
            var page = new SelectMultiAccountsPage(ViewModel.WorkOrder.Accounts, ViewModel.ExpectedCost, ViewModel.Building?.MasterID);
            page.AccountsSelected += AccountsSelected;
            await this.Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Replaces the account list wholesale, pops the picker and rebuilds the economy section so
        /// its rows and mismatch warning reflect the new accounts.
        /// </summary>
        private void AccountsSelected(object sender, List<AccountMobile> e)
        {
            ViewModel.WorkOrder.Accounts = e;

            this.Navigation.PopAsyncFixed();

            UpdateEconomyFields();
        }

        /// <summary>
        /// Makes sure at least one account exists and sets the first account's amount to the
        /// expected cost, or 0 when unset. For example, expected cost 250 with an empty list gives
        /// one account of 250. Accounts must not be null.
        /// </summary>
        private void AddMultiAccount_Tapped()
        {
            if (ViewModel.WorkOrder.Accounts.Count == 0)
            {
                ViewModel.WorkOrder.Accounts.Add(new AccountMobile { Amount = ViewModel.ExpectedCost ?? 0.0 });
            }
            ViewModel.WorkOrder.Accounts[0].Amount = ViewModel.ExpectedCost ?? 0.0;

            MultiAccounts_Tapped();
        }

        /// <summary>
        /// Regenerates the economy section: it removes the section with the economy UID from a copy
        /// of the items and inserts the fresh one at its fixed position. The list is then handed to
        /// EditView.
        /// </summary>
        void UpdateEconomyFields()
        {
            // Works on a copy so EditView.Items is changed only through UpdateItems.
            var items = new List<FormSection>(EditView.Items);

            var economySection = GetEconomySection();
            var currentSection = items.FirstOrDefault(x => x.UID == economySection.UID);
            if (currentSection != null)
            {
                items.Remove(currentSection);
            }

            // Matches GetFormItems: economy sits at 4 after content, placement, assignment and
            // deadline, or at 5 when the Status section was inserted for MasterID 0.
            int index = ViewModel.WorkOrder?.MasterID == 0 ? 5 : 4;
            items.Insert(index, economySection);

            EditView.UpdateItems(items);
        }

        #endregion

        #region Repetition

        /// <summary>
        /// Creates a default plan when none exists: it starts today, has no end date, interval 1
        /// and Weekdays "1". It then copies the form's Duration into the plan, or 1 when empty, so
        /// the repetition page sees the latest value.
        /// </summary>
        async void Repetition_Tapped()
        {
            if (ViewModel.WorkOrder.PreventivePlanMobile == null)
            {
                ViewModel.WorkOrder.PreventivePlanMobile = new PreventivePlanMobile
                { 
                    StartDateUTC = DateTime.Today, 
                    EndDateUTC = null, 
                    Interval = 1, 
                    Weekdays = "1" 
                };
            }

            ViewModel.WorkOrder.PreventivePlanMobile.Duration = ViewModel.Duration != null ? ViewModel.Duration.Value : 1;

            // Text changes update the Repetition row while the page is open; the final choice
            // arrives in RepetitionSelected.
            var page = new SelectRepetitionPage(ViewModel.WorkOrder.PreventivePlanMobile);
            page.RepetitionSelected += RepetitionSelected;
            page.RepetitionTextChangedHandler += RepetitionTextChanged;
            await this.Navigation.PushAsyncFixed(page);
        }

        #endregion

        #region Placement

        /// <summary>
        /// Same swap pattern as the economy section, inserting at index 2 when a Status section
        /// exists (MasterID 0) and 1 otherwise.
        /// </summary>
        private void UpdatePlacementFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var placementSection = GetPlacementSection();
            var currentSection = items.FirstOrDefault(x => x.UID == placementSection.UID);
            if (currentSection != null)
            {
                items.Remove(currentSection);
            }

            int index = ViewModel.WorkOrder?.MasterID == 0 ? 2 : 1;
            items.Insert(index, placementSection);

            EditView.UpdateItems(items);
        }

        /// <summary>
        /// Picks one of four layouts from the current placement: asset without a building, nothing
        /// placed, lot or map position without a building, or building with room and asset. The
        /// checks run in order and the first match returns.
        /// </summary>
        FormSection GetPlacementSection()
        {
            // The two add rows are built once and reused by several layouts below.
            var building = new NavigateFormEntry(ViewModel, "")
            {
                Label = Language.Translate("Place on building"),
                CellAccessory = global::Common.Extensions.AccessoryType.DetailButton,
                Clicked = Building_Tapped,
                Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                ImageTintColor = CalbedexUtil.CalbedexGreenColor,
                LabelColor = CalbedexUtil.CalbedexGreenColor
            };

            var map = new NavigateFormEntry(ViewModel, "")
            {
                Label = Language.Translate("Place on map"),
                CellAccessory = global::Common.Extensions.AccessoryType.DetailButton,
                Clicked = Map_Tapped,
                Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                ImageTintColor = CalbedexUtil.CalbedexGreenColor,
                LabelColor = CalbedexUtil.CalbedexGreenColor
            };

            // No building but a building part: the asset row is shown, but tapping it only
            // explains that a building must be chosen first.
            if (ViewModel.WorkOrder.RelatedBuildingMasterID <= 0 && ViewModel.WorkOrder.RelatedBuildingPartMasterID > 0)
            {
                return new FormSection
                {
                    Title = Language.Translate("Placement"),
                    UID = PlacementUID,

                    Children = new List<FormEntry>
                    {
                        new NavigateFormEntry(ViewModel, nameof(ViewModel.AssetName), "ShowAsset")
                        {
                            Label = L.T("Asset"),
                            Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                            Clicked = AssetWithoutPlacement_Tapped
                        },
                        building,
                        map
                    }
                };
            }
            // Nothing placed (no building, no map position, no lot), so only the two add rows
            // appear.
            if (ViewModel.WorkOrder.RelatedBuildingMasterID <= 0 && (ViewModel.MapPosition == null && ViewModel.WorkOrder.RelatedLotMasterID <= 0))
            {
                return new FormSection
                {
                    Title = Language.Translate("Placement"),
                    UID = PlacementUID,
                    Children = new List<FormEntry>
                    {
                        building,
                        map
                    }
                };
            }
            // A map position or lot with no building gives the GPS layout. The lot name row
            // reopens the map picker, and the add-building row stays. When a building is also set,
            // control falls through to the building layout.
            if (ViewModel.MapPosition != null || ViewModel.Lot != null)
            {
                if (ViewModel.Building == null)
                {
                    return new FormSection
                    {
                        Title = Language.Translate("Placement"),
                        UID = PlacementUID,
                        Children = new List<FormEntry>
                        {
                            new NavigateFormEntry(ViewModel, nameof(ViewModel.LotName))
                            {
                                Label = Language.Translate("GPS"),
                                Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                                Clicked = Map_Tapped
                            },
                            building
                        }
                    };
                }
            }
            // Default building layout; the map row remains so the placement can be moved to a
            // position instead.
            return new FormSection
            {
                Title = Language.Translate("Placement"),
                UID = PlacementUID,

                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.BuildingName))
                    {
                        Label = Language.Translate("Building"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Building_Tapped
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.RoomName), "ShowRoom")
                    {
                        Label = Language.Translate("Room"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Room_Tapped
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.AssetName), "ShowAsset")
                    {
                        Label = L.T("Asset"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Asset_Tapped
                    },
                    map
                }
            };
        }

        /// <summary>
        /// Tap action for the asset row in the asset-without-building layout; it only shows an
        /// alert and changes nothing.
        /// </summary>
        void AssetWithoutPlacement_Tapped()
        {
            DisplayAlert(L.T("Can not be changed"), L.T("The asset has no placement, please select a building to change asset."), L.T("OK"));
        }

        #endregion

        #region Assignment

        /// <summary>
        /// Section, responsible, service agreement and external responsible rows are always
        /// present. The Contact row is added only while an external executor is set, and choosing
        /// an executor rebuilds this section through UpdateAssignmentFields.
        /// </summary>
        FormSection GetAssignmentSection()
        {
            var assignmentSection = new FormSection
            {
                Title = L.T("Allocation"),
                UID = AssignmentUID,
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.SectionName))
                    {
                        Label = L.T("Section"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Section_Tapped
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.SectionUserName))
                    {
                        Label = L.T("Responsible"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = SectionUser_Tapped
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.ServiceAgreementName))
                    {
                        Label = L.T("Service agreement"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        ShowOptionalText = true,
                        Clicked = ServiceAgreement_Tapped
                    },
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.ExternalExecutorName))
                    {
                        Label = L.T("External responsible"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        ShowOptionalText = true,
                        Clicked = ExternalExecutor_Tapped
                    }
                }
            };

            if (ViewModel.ExternalExecutor != null)
            {
                assignmentSection.Children.Add(new NavigateFormEntry(ViewModel, nameof(ViewModel.ContactName))
                {
                    Label = L.T("Contact"),
                    Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                    ShowOptionalText = true,
                    Clicked = Contact_Tapped
                });
            }

            return assignmentSection;
        }

        /// <summary>
        /// Swaps in a fresh assignment section at index 3 when a Status section exists (MasterID 0)
        /// and 2 otherwise.
        /// </summary>
        void UpdateAssignmentFields()
        {
            var items = new List<FormSection>(EditView.Items);

            var assignmentSection = GetAssignmentSection();
            var currentSection = items.FirstOrDefault(x => x.UID == assignmentSection.UID);
            if (currentSection != null)
            {
                items.Remove(currentSection);
            }

            int index = ViewModel.WorkOrder?.MasterID == 0 ? 3 : 2;
            items.Insert(index, assignmentSection);

            EditView.UpdateItems(items);
        }

        #endregion

        #region Events

        /// <summary>
        /// Keeps the Repetition row's text in step with the repetition page while it is open.
        /// </summary>
        private void RepetitionTextChanged(object sender, string e)
        {
            ViewModel.PreventivePlanText = e;
        }

        /// <summary>
        /// NoPlan clears the plan, shows the deadline and sets the text to the "Never" label. Any
        /// other plan hides the deadline and is stored, with its text already delivered through
        /// RepetitionTextChanged.
        /// </summary>
        private void RepetitionSelected(object sender, PreventivePlanMobile preventivePlanMobile)
        {
            (sender as SelectRepetitionPage).RepetitionSelected -= RepetitionSelected;

            if (preventivePlanMobile.IntervalType == PlanIntervalMobileTypeEnum.NoPlan)
            {
                deadline.Visible = true;
                ViewModel.PreventivePlanMobile = null;
                ViewModel.PreventivePlanText = L.T("Never");
            }
            else
            {
                deadline.Visible = false;
                ViewModel.PreventivePlanMobile = preventivePlanMobile;
            }

            this.Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// Raises OnCompleted and closes the modal; later calls return at once through
        /// sendClickedOnce.
        /// </summary>
        private void Send_Clicked(object sender, EventArgs e)
        {
            if (sendClickedOnce)
                return;

            sendClickedOnce = true;

            OnCompleted?.Invoke(this, null);
            this.Navigation.PopModalAsyncFixed();
        }

        private void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
        {
            // The missing field names are joined with ", " after the header and a blank line, so
            // two names give one comma-separated line.
            string message = L.T("The following fields are required") + ":\n\n" + string.Join(", ", missingFields);
            DisplayAlert(L.T("Missing fields"), message, L.T("OK"));
        }

        /// <summary>
        /// Waits for the alert to close before rebuilding the economy section, so the mismatch
        /// row's visibility is recomputed afterwards. The mismatch row also uses this method as its
        /// tap action, passing a null sender.
        /// </summary>
        private async void ViewModel_AccountErrorHandler(object sender, EventArgs e)
        {
            await DisplayAlert(L.T("Mismatch between the total sum and price."), L.T("The sum of the accounts does’t match the expected cost of the work order."), L.T("OK"));

            UpdateEconomyFields();
        }

        /// <summary>
        /// The list must hold at least two strings: the alert title first and the message second.
        /// </summary>
        private void ViewModel_DisplayErrorHandler(object sender, List<string> texts)
        {
            DisplayAlert(texts[0], texts[1], L.T("OK"));
        }

        /// <summary>
        /// Choosing Order sets the view model action to OrderWorkOrder and sends with
        /// OrderWorkOrder. Declining sends with Save and leaves the action unchanged.
        /// </summary>
        private async void ViewModel_ShowOrderNowPopup(object sender, EventArgs e)
        {
            var order = await DisplayAlert(L.T("Should order work order? (title)"), L.T("Should order work order? (text)"), L.T("Order"), L.T("Do not order"));
            
            if (order)
            {
                ViewModel.Action = WorkOrderMobileAction.OrderWorkOrder;
            }
            ViewModel.Send(order ? WorkOrderActionEnum.OrderWorkOrder : WorkOrderActionEnum.Save);
        }

        /// <summary>
        /// Opens the site picker with the current building preselected, 0 when none.
        /// </summary>
        async void Building_Tapped()
        {
            var page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.Site), ViewModel.Building?.MasterID ?? 0);
            page.SelectionFinishedHandler += BuildingSelected;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// When the building changes, any accounts or project not available on the new building are
        /// cleared after confirmation. Cancel returns early, so the picker stays open and
        /// subscribed and another building can be chosen. Once accepted, the building replaces any
        /// lot or map position, and the placement section is rebuilt after the picker pops.
        /// </summary>
        private async void BuildingSelected(object sender, SelectedLocation location)
        {
            if (location.SelectedBuilding.MasterID != ViewModel.WorkOrder.RelatedBuildingMasterID)
            {
                // Any() first lets an empty list skip the check. For example, accounts 5 and 7
                // with available IDs {5} trigger the prompt, because 7 is missing.
                if (ViewModel.WorkOrder.Accounts.Any() && ViewModel.WorkOrder.Accounts.Any(a => !location.SelectedBuilding.AvailableAccountMasterIds.Contains(a.AccountMasterID)))
                {
                    if (await DisplayAlert(L.T("Invalid combination"),
                                                    L.T("One or more of the selected account(s) are not allowed for this building. Continuing will clear the selected for account(s)."),
                                                    L.T("Continue"), L.T("Cancel")))
                    {
                        ViewModel.WorkOrder.Accounts = new List<AccountMobile>();
                    }
                    else
                    {
                        return;
                    }
                }

                // Project compatibility is checked only when a project is assigned.
                if (ViewModel.WorkOrder.AssignedProjectMasterID.HasValue)
                {
                    if (!location.SelectedBuilding.AvailableProjectMasterIds.Contains(ViewModel.WorkOrder.AssignedProjectMasterID.Value))
                    {
                        if (await DisplayAlert(L.T("Invalid combination"),
                                                        L.T("The selected project is not allowed for this building. Continuing will clear the selected project."),
                                                        L.T("Continue"), L.T("Cancel")))
                        {
                            ViewModel.Project = null;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            (sender as SelectLocationPage).SelectionFinishedHandler -= BuildingSelected;

            // Clearing lot and map position makes GetPlacementSection choose the building layout
            // for the new building.
            ViewModel.Lot = null;
            ViewModel.MapPosition = null;
            ViewModel.Building = location.SelectedBuilding;

            // Awaited so the placement rebuild happens after the picker is gone.
            await this.Navigation.PopAsyncFixed();

            UpdatePlacementFields();
        }

        /// <summary>
        /// Opens the lot picker at the current position and lot, at the lot alone, or empty. The
        /// last argument is true when the work order is not editable in the first two cases and
        /// always false in the empty case.
        /// </summary>
        async void Map_Tapped()
        {
            SelectLocationPage page;
            if (ViewModel.MapPosition != null)
            {
                page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.Lot), ViewModel.Lot?.MasterID ?? 0, ViewModel.MapPosition, false, !ViewModel.WorkOrder.IsEditable);
            }
            else if (ViewModel.Lot != null)
            {
                page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.Lot), ViewModel.Lot.MasterID, null, false, !ViewModel.WorkOrder.IsEditable);
            }
            else
            {
                page = new SelectLocationPage(new SelectLocationPageSettings(SelectLocationType.Lot), 0, null, false, false);
            }
            page.SelectionFinishedHandler += PositionSelected;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Mirror of BuildingSelected: the chosen lot and position replace the building, so the
        /// rebuilt section uses the GPS layout. The pop is not awaited, so the rebuild starts while
        /// the page is still being removed.
        /// </summary>
        private void PositionSelected(object sender, SelectedLocation location)
        {
            (sender as SelectLocationPage).SelectionFinishedHandler -= PositionSelected;

            ViewModel.Lot = location.SelectedLot;
            ViewModel.MapPosition = location.SelectedPosition;
            ViewModel.Building = null;

            this.Navigation.PopAsyncFixed();

            UpdatePlacementFields();
        }

        /// <summary>
        /// Requires placement access and passes the building, current room and the work order's
        /// stored map coordinates. The result comes through RoomSelected or
        /// DrawingPositionSelected, and each of them detaches both handlers.
        /// </summary>
        async void Room_Tapped()
        {
            if (ViewModel.HasPlacementAccess)
            {
                var page = new SelectRoomPage(ViewModel.Building?.MasterID ?? 0, ViewModel.Room?.MasterID ?? 0, new Point(ViewModel.WorkOrder.MapX, ViewModel.WorkOrder.MapY));
                page.RoomSelected += RoomSelected;
                page.PositionSelected += DrawingPositionSelected;
                await Navigation.PushAsyncFixed(page);
            }
            else
            {
                await DisplayAlert(L.T("No access"), L.T("You do not have access to the selected building, and must change it in order to change the related room."), L.T("OK"));
            }
        }

        /// <summary>
        /// A room without a point clears DrawingPosition and takes the floor's first drawing when
        /// the floor has any. With floor ID 0 or less the drawing ID is reset to 0. A cached floor
        /// without drawings, or one not found, leaves DrawingMasterID unchanged.
        /// </summary>
        private void RoomSelected(object sender, RoomMobile room)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelected;
            (sender as SelectRoomPage).PositionSelected -= DrawingPositionSelected;

            ViewModel.Room = room;
            ViewModel.DrawingPosition = null;
            ViewModel.FloorMasterID = room.FloorMasterId;

            if (room.FloorMasterId > 0)
            {
                var floorInfo = FloorCache.Instance.GetFloor(room.FloorMasterId);
                if (floorInfo != null && floorInfo.DrawingMasterIds.Count > 0)
                {
                    ViewModel.DrawingMasterID = floorInfo.DrawingMasterIds.FirstOrDefault();
                }
            }
            else
            {
                ViewModel.DrawingMasterID = 0;
            }

            this.Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// A point on a drawing sets room, position, drawing and floor from the picker's result;
        /// the pop is posted to the main thread.
        /// </summary>
        private void DrawingPositionSelected(object sender, RoomMobileAndMapPos pos)
        {
            (sender as SelectRoomPage).RoomSelected -= RoomSelected;
            (sender as SelectRoomPage).PositionSelected -= DrawingPositionSelected;

            ViewModel.Room = pos.RoomMobile;
            ViewModel.DrawingPosition = new Point(pos.MapX, pos.MapY);
            ViewModel.DrawingMasterID = pos.DrawingMasterID;
            ViewModel.FloorMasterID = pos.FloorMasterID;

            Device.BeginInvokeOnMainThread(() =>
            {
                this.Navigation.PopAsyncFixed();
            });
        }

        /// <summary>
        /// Requires placement access; the picker is filtered by current building and room and
        /// preselects the current asset, each 0 when unset.
        /// </summary>
        async void Asset_Tapped()
        {
            if (ViewModel.HasPlacementAccess)
            {
                var page = new SelectAssetPage(ViewModel.Building?.MasterID ?? 0, ViewModel.Room?.MasterID ?? 0, ViewModel.Asset?.MasterID ?? 0);
                page.AssetSelected += AssetSelected;
                await Navigation.PushAsyncFixed(page);
            }
            else
            {
                await DisplayAlert(L.T("No access"), L.T("You do not have access to the selected building, and must change it in order to change the related asset."), L.T("OK"));
            }
        }

        private void AssetSelected(object sender, AssetItem e)
        {
            (sender as SelectAssetPage).AssetSelected -= AssetSelected;
            // Only the asset is set; the placement section is not rebuilt because the asset row is
            // bound to AssetName.
            ViewModel.Asset = e;
            this.Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// Offers New, Ongoing and Complete, plus Planned without an external executor or Ordered
        /// with one. The chosen label is compared against each status string, so Cancel or
        /// dismissal matches none and leaves Status as it is.
        /// </summary>
        async void Status_Tapped()
        {
            List<string> actions = new List<string>();
            actions.Add(WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.New));
            actions.Add(WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Ongoing));
            if (ViewModel.ExternalExecutor is null)
            {
                actions.Add(WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Planned));
            }
            else
            {
                actions.Add(WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Ordered));
            }
            actions.Add(WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Complete));

            var result = await DisplayActionSheet(L.T("Status"), L.T("Cancel"), null, actions.ToArray());

            if (result == WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Ongoing))
            {
                ViewModel.Status = WorkOrderStatusEnum.Ongoing;
            }
            if (result == WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Planned))
            {
                ViewModel.Status = WorkOrderStatusEnum.Planned;
            }
            if (result == WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Complete))
            {
                ViewModel.Status = WorkOrderStatusEnum.Complete;
            }
            if (result == WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.Ordered))
            {
                ViewModel.Status = WorkOrderStatusEnum.Ordered;
            }
            if (result == WorkOrderUtilities.StatusToString(WorkOrderStatusEnum.New))
            {
                ViewModel.Status = WorkOrderStatusEnum.New;
            }
        }

        void Section_Tapped()
        {
            // The current section ID is passed both as the selection and as the section filter.
            var page = new SelectOrganizationPage(OrganisationObjectType.Section, ViewModel.Section?.MasterID ?? 0, ViewModel.Section?.MasterID ?? 0);
            OpenOrganisationPage(page);
        }

        void SectionUser_Tapped()
        {
            // Users are listed for the current section, 0 when none is chosen.
            var page = new SelectOrganizationPage(OrganisationObjectType.SectionUser, ViewModel.SectionUser?.MasterID ?? 0, ViewModel.Section?.MasterID ?? 0);
            OpenOrganisationPage(page);
        }

        void Priority_Tapped()
        {
            // The current priority ID is passed both as the selection and as the named priority
            // filter.
            var page = new SelectOrganizationPage(OrganisationObjectType.WorkOrderPriority, ViewModel.Priority?.MasterID ?? 0, priorityMasterID: ViewModel.Priority?.MasterID ?? 0);
            OpenOrganisationPage(page);
        }

        void ServiceAgreement_Tapped()
        {
            var page = new SelectOrganizationPage(OrganisationObjectType.ServiceAgreement, ViewModel.ServiceAgreement?.MasterID ?? 0);
            OpenOrganisationPage(page);
        }

        void ExternalExecutor_Tapped()
        {
            // The external executor list is narrowed by section, service agreement and building,
            // each 0 when unset.
            var building = ViewModel.Building?.MasterID ?? 0;
            var section = ViewModel.Section?.MasterID ?? 0;
            var serviceAgreement = ViewModel.ServiceAgreement?.MasterID ?? 0;
            var page = new SelectOrganizationPage(OrganisationObjectType.ExternalExecutor, ViewModel.ExternalExecutor?.MasterID ?? 0, section, serviceAgreement, building);
            OpenOrganisationPage(page);
        }

        /// <summary>
        /// A section is required first. Three contact groups are gathered: cached users of that
        /// section, contacts linked to the building, and the work order's external contacts. Any
        /// missing source becomes an empty list.
        /// </summary>
        async void Contact_Tapped()
        {
            if (ViewModel.Section == null)
            {
                await DisplayAlert(L.T("No section selected"), L.T("You must select a section to change the contact person"), L.T("OK"));
                return;
            }

            var sectionMasterID = ViewModel.Section.MasterID;
            var sectionUsers = UserCache.Instance.OrganisationCache.SectionUsers?
                .Where(u => u.SectionID == sectionMasterID)
                .Select(u => new ExtendedMobileContactPerson(new MobileContactPerson
                {
                    ContactType = ContactTypeEnum.SectionUser,
                    MasterID = u.MasterID,
                    SectionMasterID = u.SectionID,
                    Name = u.Name,
                    Email = u.Email,
                    PhoneNumber = u.PhoneNumber
                }))
                .ToList();

            sectionUsers = sectionUsers ?? new List<ExtendedMobileContactPerson>();

            var buildingContacts = new List<ExtendedMobileContactPerson>();
            if (ViewModel.Building != null)
            {
                buildingContacts = UserCache.Instance.ContactPersonCache.GetContactPersonsForBuilding(ViewModel.Building.RelatedContactPersonMasterIDs);
            }

            var externalContacts = ViewModel.WorkOrder.ContactPersons?.Where(u => u.ContactType == ContactTypeEnum.External).Select(c => new ExtendedMobileContactPerson(c)).ToList();
            externalContacts = externalContacts ?? new List<ExtendedMobileContactPerson>();

            var page = new SelectContactPage(sectionUsers, buildingContacts, externalContacts);
            page.ItemSelected += ContactItemSelected;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Pops the picker before assigning the chosen contact.
        /// </summary>
        private void ContactItemSelected(object sender, MobileContactPerson e)
        {
            (sender as SelectContactPage).ItemSelected -= ContactItemSelected;
            this.Navigation.PopAsyncFixed();

            ViewModel.Contact = e;
        }

        void Project_Tapped()
        {
            // Projects are filtered by building and lot, 0 for either when unset.
            int lotMasterID = 0;
            if (ViewModel.Lot != null)
            {
                lotMasterID = ViewModel.Lot.MasterID;
            }
            var page = new SelectOrganizationPage(OrganisationObjectType.Project, ViewModel.Project?.MasterID ?? 0, 0, 0, ViewModel.Building?.MasterID ?? 0, 0, null, lotMasterID);
            OpenOrganisationPage(page);
        }

        /// <summary>
        /// Common entry to every organisation picker: it handles both selection and removal, and
        /// each handler detaches both events from the page that raised it.
        /// </summary>
        private async void OpenOrganisationPage(SelectOrganizationPage page)
        {
            page.ItemSelected += OrganisationItemSelected;
            page.ItemRemoved += OrganisationItemRemoved;
            await Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Dispatches on the runtime type of the chosen item. A responsible user chosen while an
        /// external executor is set, or an executor chosen while a user is set, makes that user the
        /// contact. An account replaces the list with a single account carrying no amount and
        /// rebuilds the economy section.
        /// </summary>
        private void OrganisationItemSelected(object sender, object e)
        {
            ((SelectOrganizationPage)sender).ItemSelected -= OrganisationItemSelected;
            ((SelectOrganizationPage)sender).ItemRemoved -= OrganisationItemRemoved;

            if (e is Section section)
            {
                ViewModel.Section = section;
            }
            else if (e is SectionUser user)
            {
                ViewModel.SectionUser = user;

                if (ViewModel.ExternalExecutor != null)
                {
                    ViewModel.Contact = new MobileContactPerson
                    {
                        ContactType = ContactTypeEnum.SectionUser,
                        MasterID = ViewModel.SectionUser.MasterID,
                        Name = ViewModel.SectionUser.Name,
                        SectionMasterID = ViewModel.SectionUser.SectionID,
                        Email = ViewModel.SectionUser.Email
                    };
                }
                // Rebuilt after a user choice so the Contact row matches whether an external
                // executor is set.
                UpdateAssignmentFields();
            }
            else if (e is RPC_Company externalExecutor)
            {
                ViewModel.ExternalExecutor = externalExecutor;

                if (ViewModel.SectionUser != null)
                {
                    ViewModel.Contact = new MobileContactPerson
                    {
                        ContactType = ContactTypeEnum.SectionUser,
                        MasterID = ViewModel.SectionUser.MasterID,
                        Name = ViewModel.SectionUser.Name,
                        SectionMasterID = ViewModel.SectionUser.SectionID,
                        Email = ViewModel.SectionUser.Email
                    };
                }

                // Status is adjusted for the new executor before the assignment section is rebuilt
                // with its Contact row.
                UpdateStatus();
                UpdateAssignmentFields();
            }
            else if (e is RPC_ServiceAgreement serviceAgreement)
            {
                ViewModel.ServiceAgreement = serviceAgreement;
            }
            else if (e is RPC_Account account)
            {
                ViewModel.WorkOrder.Accounts = new List<AccountMobile> { new AccountMobile { AccountMasterID = account.MasterID } };

                UpdateEconomyFields();
            }
            else if (e is RPC_Project project)
            {
                ViewModel.Project = project;
            }
            else if (e is WorkOrderPriority priority)
            {
                ViewModel.Priority = priority;
            }

            this.Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// Adding an external executor turns Ongoing or Planned into Ordering; without one,
        /// Ordering or Ordered goes back to Ongoing. All other statuses are kept.
        /// </summary>
        private void UpdateStatus()
        {
            if (ViewModel.ExternalExecutor != null)
            {
                if (ViewModel.Status == WorkOrderStatusEnum.Ongoing ||
                    ViewModel.Status == WorkOrderStatusEnum.Planned)
                {
                    ViewModel.Status = WorkOrderStatusEnum.Ordering;
                }
            }
            else
            {
                if (ViewModel.Status == WorkOrderStatusEnum.Ordering ||
                    ViewModel.Status == WorkOrderStatusEnum.Ordered)
                {
                    ViewModel.Status = WorkOrderStatusEnum.Ongoing;
                }
            }
        }

        /// <summary>
        /// Only service agreement, external executor and account removals change anything. Removing
        /// the executor also adjusts status, and removing accounts empties the list and rebuilds
        /// the economy section; every other type just pops the picker.
        /// </summary>
        private void OrganisationItemRemoved(object sender, OrganisationObjectType e)
        {
            ((SelectOrganizationPage)sender).ItemSelected -= OrganisationItemSelected;
            ((SelectOrganizationPage)sender).ItemRemoved -= OrganisationItemRemoved;

            switch (e)
            {
                case OrganisationObjectType.ServiceAgreement:
                    ViewModel.ServiceAgreement = null;
                    break;
                case OrganisationObjectType.ExternalExecutor:
                    ViewModel.ExternalExecutor = null;
                    UpdateStatus();
                    break;
                case OrganisationObjectType.Account:
                    ViewModel.WorkOrder.Accounts = new List<AccountMobile>();
                    
                    UpdateEconomyFields();
                    break;
            }

            this.Navigation.PopAsyncFixed();
        }

        #endregion
    }
}
