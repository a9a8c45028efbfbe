/*
 * Lets the user split a work order's expected cost across several accounts, each with its own
 * amount, and raises AccountsSelected only when the list is empty or the amounts add up to the
 * expected cost. The form is rebuilt from ViewModel.Accounts after every structural change: an
 * expected-cost section, then one section per account with a picker row, an amount row and a
 * remove row, then an add row while below the settings limit. Picking or adding an account pushes
 * a SelectOrganizationPage. The fields createNew, currentAccount and currentEntry record which
 * account is being edited across that navigation, so they are set before the page is pushed and
 * read in its selected and removed handlers.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.Common.ViewModels;
using FMApp.PreventiveMaintenance.ViewModels;
using FM.Common.Views;
using FM.Common.Controls;
using FM.Service;
using Xamarin.Forms;
using FM.Common.Caching;

#endregion

namespace FMApp.PreventiveMaintenance.Views
{
    public partial class SelectMultiAccountsPage : ContentPage
    {
        /// <summary>
        /// Raised with the ViewModel's own Accounts list reference, not a separate list built for
        /// the event.
        /// </summary>
        public event EventHandler<List<AccountMobile>> AccountsSelected;
        public SelectMultiAccountsViewModel ViewModel;

        /// <summary>
        /// Recreated from scratch each time GetAccountsItems runs, holding the account picker rows
        /// in the same order as ViewModel.Accounts.
        /// </summary>
        List<NavigateFormEntry> accountsNavigateFormEntries;
        AccountMobile currentAccount;
        NavigateFormEntry currentEntry;
        /// <summary>
        /// True from tapping the add row until an account is picked, telling
        /// OrganisationMultiItemSelected to append a new AccountMobile instead of editing
        /// currentAccount.
        /// </summary>
        bool createNew;

        public SelectMultiAccountsPage(List<AccountMobile> accounts, double? expectedCost, int? buildingMasterID)
        {
            ViewModel = new SelectMultiAccountsViewModel(accounts, expectedCost, buildingMasterID);
            BindingContext = ViewModel;

            ViewModel.SelectMultiAccountHandler += SelectMultiAccountClicked;
            // SetupUI runs after InitializeComponent because it uses EditView and SaveButton,
            // which the XAML initialisation creates.
            InitializeComponent();
            SetupUI();
        }

        async void SelectMultiAccountClicked (object sender, EventArgs e)
        {
            double sum = 0;
            foreach (AccountMobile account in ViewModel.Accounts)
            {
                sum += account.Amount;
            }

            // An empty list passes whatever the sum is; otherwise the tolerance is 0.01, e.g.
            // expected 100 with amounts 60 and 39.995 gives a difference of 0.005 and passes,
            // while 60 and 39.98 shows the alert.
            if (!ViewModel.Accounts.Any() || Math.Abs(sum - ViewModel.ExpectedCost) < 0.01)
            {
                AccountsSelected?.Invoke(this, ViewModel.Accounts);
            }
            else
            {
                await DisplayAlert(L.T("Mismatch between the total sum and price."), L.T("The sum of the accounts does’t match the expected cost of the work order."), L.T("OK"));
            }
        }

        void SetupUI()
        {
            // The first build assigns Items directly; later rebuilds go through UpdateItems and
            // EditView.UpdateItems.
            EditView.Items = GetFormItems();

            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
            if (Device.RuntimePlatform == Device.iOS) {
                SaveButton.Icon = null;
            }
        }

        void UpdateItems()
        {
            // The rebuild is posted to the main thread because it is triggered from navigation
            // callbacks and after awaited alerts.
            Device.BeginInvokeOnMainThread(() => {
                List<FormSection> items = GetFormItems();
                EditView.UpdateItems(items);
            });
        }

        List<FormSection> GetFormItems()
        {
            List<FormSection> items = new List<FormSection>();

            FormSection section = new FormSection {
                UID = "Expected costs",
                Children = new List<FormEntry> {
                    new NavigateFormEntry(L.T("Expected costs"), ViewModel.ExpectedCostString) {
                        UID = "ExpectedCost",
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        CellAccessory = AccessoryType.None
                    }
                }
            };
            items.Add(section);

            items.AddRange(GetAccountsItems());

            return items;
        }

        List<FormSection> GetAccountsItems()
        {
            List<FormSection> items = new List<FormSection>();
            accountsNavigateFormEntries = new List<NavigateFormEntry>();
            int i = 0;
            foreach (AccountMobile account in ViewModel.Accounts)
            {
                // A per-iteration copy of i, because the remove lambda would otherwise see the
                // final value of the shared counter, e.g. 3 for every row of a three-account list.
                int localAccountIndex = i;
                FormSection accountSection = new FormSection {
                    UID = $"Account_{localAccountIndex}",
                    Children = new List<FormEntry>()
                };

                RPC_Account rpcAccount = null;
                // An AccountMasterID of 0 means no account is chosen, as after
                // OrganisationMultiItemRemoved, so the picker row shows an empty name.
                if (account.AccountMasterID > 0)
                {
                    rpcAccount = UserCache.Instance.OrganisationCache.GetAccount(account.AccountMasterID);
                }

                var accountEntry = new NavigateFormEntry(viewModel: ViewModel) {
                    UID = $"Account_{i}",
                    IsRequired = true,
                    Value = rpcAccount?.Name ?? "",
                    Label = Language.Translate("Account"),
                };
                // Clicked is set after construction because a lambda inside the object initializer
                // cannot refer to accountEntry before it is assigned.
                accountEntry.Clicked = () =>
                {
                    MultiAccount_Tapped(accountEntry, account);
                };
                accountSection.Children.Add(accountEntry);
                accountsNavigateFormEntries.Add(accountEntry);

                var amountEntry = new FloatFormEntry
                {
                    UID = $"Amount_{i}",
                    TypedValue = (account.Amount).ToString() ?? "",
                    Label = L.T("Amount"),
                    DataObject = account
                };
                // Amount edits change the model in place without rebuilding the form.
                amountEntry.ValueChanged += AmountEntry_ValueChanged;
                accountSection.Children.Add(amountEntry);

                var removeRowEntry = new NavigateFormEntry(viewModel: ViewModel) {
                    Image = "Close.png",
                    ImageTintColor = CalbedexUtil.ErrorColor,
                    LabelColor = CalbedexUtil.ErrorColor,
                    Label = Language.Translate("Remove account"),
                    CellAccessory = AccessoryType.Arrow,
                    Clicked = () =>
                    {
                        RemoveMultiAccount_Tapped(localAccountIndex);
                    },
                };
                accountSection.Children.Add(removeRowEntry);

                items.Add(accountSection);

                ++i;
            }

            // The add row is shown only below the settings limit, e.g. with a limit of 3 and three
            // accounts it is left out.
            if (ViewModel.Accounts.Count < UserCache.Instance.Settings.MultiAccountLimit )
            {
                FormSection addAccountSection = new FormSection {
                    Children = new List<FormEntry> {
                        new NavigateFormEntry(viewModel: ViewModel) {
                            Image = Device.RuntimePlatform == Device.iOS ? "Add.png" : "Plus.png",
                            ImageTintColor = CalbedexUtil.CalbedexGreenColor,
                            LabelColor = CalbedexUtil.CalbedexGreenColor,
                            Label = Language.Translate("Add account"),
                            CellAccessory = AccessoryType.Arrow,
                            Clicked = AddMultiAccount_Tapped
                        }
                    }
                };
                items.Add(addAccountSection);
            }

            return items;
        }

        void AmountEntry_ValueChanged(object sender, double? amount)
        {
            FloatFormEntry formEntry = sender as FloatFormEntry;
            AccountMobile account = formEntry.DataObject as AccountMobile;
            MultiAccountPriceChanged(formEntry, account, amount);
        }
        
        async void RemoveMultiAccount_Tapped(int i)
        {
            if (await DisplayAlert(L.T("Remove account?"), L.T("Are you sure you want to remove this account from the work order?"), L.T("Remove"), L.T("Cancel")))
            {
                // The index comes from the last rebuild; since the form is rebuilt right after,
                // the remaining rows get fresh indices.
                ViewModel.Accounts.RemoveAt(i);
                UpdateItems();
            }
        }

        void AddMultiAccount_Tapped()
        {
            createNew = true;
            OpenOrganisationMultiAccountPage(GetOrganisationPage());
        }

        void MultiAccountPriceChanged(FloatFormEntry entry, AccountMobile account, double? value)
        {
            // A cleared field (null) is stored as an amount of 0.
            account.Amount = (double)(value == null ? 0 : value);

            double sum = ViewModel.Accounts.Sum(a => a.Amount);
            // Only the edited entry's IsRequired flag is refreshed, marking it when the total
            // differs from the expected cost by more than 0.000001, a much tighter margin than the
            // 0.01 used when saving.
            entry.IsRequired = Math.Abs(sum - ViewModel.ExpectedCost) > 0.000001;
        }

        SelectOrganizationPage GetOrganisationPage(AccountMobile account = null)
        {
            // Collects the master ID of every account already listed, including 0 for rows whose
            // account was cleared, and hands them to the picker.
            List<int> accountMasterIDs = new List<int>();
            foreach (AccountMobile a in ViewModel.Accounts)
            {
                accountMasterIDs.Add(a.AccountMasterID);
            }
            // In the add case account is null, so 0 is passed as the current selection.
            return new SelectOrganizationPage(OrganisationObjectType.Account,
                account?.AccountMasterID ?? 0,
                0, 0, ViewModel.BuildingMasterID, 0, accountMasterIDs, 0);
        }

        void MultiAccount_Tapped(NavigateFormEntry entry, AccountMobile account)
        {
            // Reset so that a pending add that never completed does not make this edit append a
            // new account.
            createNew = false;
            currentAccount = account;
            currentEntry = entry;
            OpenOrganisationMultiAccountPage(GetOrganisationPage(account));
        }

        async void OpenOrganisationMultiAccountPage(SelectOrganizationPage page)
        {
            // Both handlers are subscribed per pushed page and each handler unsubscribes both, so
            // a page reports back at most once.
            page.ItemSelected += OrganisationMultiItemSelected;
            page.ItemRemoved += OrganisationMultiItemRemoved;
            await Navigation.PushAsyncFixed(page);
        }

        void OrganisationMultiItemSelected(object sender, object e)
        {
            var page = sender as SelectOrganizationPage;
            page.ItemSelected -= OrganisationMultiItemSelected;
            page.ItemRemoved -= OrganisationMultiItemRemoved;

            // A null or non-RPC_Account result leaves the model unchanged, but the page is still
            // popped and the form rebuilt.
            var account = e as RPC_Account;
            if (account != null)
            {
                if (createNew)
                {
                    // A new AccountMobile is created only once a selection arrives, so backing out
                    // of an add leaves no empty row.
                    currentAccount = new AccountMobile();
                    ViewModel.Accounts.Add(currentAccount);
                    createNew = false;
                }
                currentAccount.AccountMasterID = account.MasterID;

                if (currentEntry != null)
                {
                    currentEntry.Value = account.Name;
                }
            }
            Navigation.PopAsyncFixed();
            // The rebuild adds a section for a newly added account and refreshes the names of
            // existing ones.
            UpdateItems();
        }

        void OrganisationMultiItemRemoved(object sender, FM.Common.ViewModels.OrganisationObjectType e)
        {
            var page = sender as SelectOrganizationPage;
            page.ItemSelected -= OrganisationMultiItemSelected;
            page.ItemRemoved -= OrganisationMultiItemRemoved;

            // The row stays with its amount but no account, and after the rebuild its picker shows
            // an empty name.
            currentAccount.AccountMasterID = 0;
            currentEntry.Value = null;
            Navigation.PopAsyncFixed();
            UpdateItems();
        }
    }
}
