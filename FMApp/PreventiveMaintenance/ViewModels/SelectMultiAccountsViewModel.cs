/*
 * Holds the state of an account-split screen. It keeps a copy of the given accounts, the expected
 * cost and the building id, with a missing value stored as 0. Its command raises
 * SelectMultiAccountHandler with null event args so that the page can react.
 */
using Common.Utilities;
using FM.Service;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using static Common.Utilities.L;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public class SelectMultiAccountsViewModel : global::Common.ViewModels.ViewModelBase
    {
        #region Commands
        public ICommand SelectMultiAccountCommand { get; }

        #endregion

        #region Events
        public event EventHandler SelectMultiAccountHandler;

        #endregion
        
        public List<AccountMobile> Accounts;

        public double ExpectedCost;
        public string ExpectedCostString
        {
            // Uses the current culture's number format, so 12.5 may show as "12,5".
            get => ExpectedCost.ToString();
        }
        public int BuildingMasterID;

        public SelectMultiAccountsViewModel(List<AccountMobile> accounts, double? expectedCost, int? buildingMasterID)
        {
            ExpectedCost = expectedCost.GetValueOrDefault();
            BuildingMasterID = buildingMasterID.GetValueOrDefault();


            // Fresh objects carry over only AccountMasterID and Amount, so edits here do not touch
            // the caller's instances. A null accounts list makes the loop throw.
            Accounts = new List<AccountMobile>();

            foreach (AccountMobile account in accounts)
            {
                Accounts.Add(new AccountMobile
                {
                    AccountMasterID = account.AccountMasterID,
                    Amount = account.Amount
                });
            }
            
            PageTitle = T("Accounts");

            SelectMultiAccountCommand = new ClickCommand(() =>
            {
                SelectMultiAccountHandler?.Invoke(this, null);
            });
        }

        
    }
}
