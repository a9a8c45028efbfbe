/*
 * Customer selection screen model. The user enters a customer number or alias, and LoadCustomer
 * checks connectivity and the version gate, saves the lowercased entry, then looks up a config by
 * id and, if none is found, by alias. A config that is found goes to LoadConfig. Lookup failures
 * become a LoginFailed event, whose text is replaced by a no-connection message when offline. The
 * saved customer id or alias is read back into CustomerNumber when the model is built, so the last
 * entry is prefilled.
 */
using System;
using System.Windows.Input;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;
using Xamarin.Forms;
using Common.DependencyServices;

namespace FM.Common.ViewModels
{
    public partial class SelectCustomerViewModel : ViewModelBase
    {
        private string _CustomerNumberPlaceholder = L.T("Customer");

        public string CustomerNumberPlaceholder
        {
            get { return _CustomerNumberPlaceholder; }
            set
            {
                if (string.Equals(_CustomerNumberPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CustomerNumberPlaceholder = value;
                OnPropertyChanged(nameof(CustomerNumberPlaceholder));
            }
        }

        private ICommand _LoginCommand;

        public ICommand LoginCommand
        {
            get { return _LoginCommand; }
            private set
            {
                if (Equals(_LoginCommand, value))
                {
                    return;
                }

                _LoginCommand = value;
                OnPropertyChanged(nameof(LoginCommand));
            }
        }

        public event EventHandler CustomerLoaded;

        private ICommand _ForgotPasswordCommand;

        public ICommand ForgotPasswordCommand
        {
            get { return _ForgotPasswordCommand; }
            private set
            {
                if (Equals(_ForgotPasswordCommand, value))
                {
                    return;
                }

                _ForgotPasswordCommand = value;
                OnPropertyChanged(nameof(ForgotPasswordCommand));
            }
        }

        private ICommand _ClearCustomerCommand;

        public ICommand ClearCustomerCommand
        {
            get { return _ClearCustomerCommand; }
            private set
            {
                if (Equals(_ClearCustomerCommand, value))
                {
                    return;
                }

                _ClearCustomerCommand = value;
                OnPropertyChanged(nameof(ClearCustomerCommand));
            }
        }

        private string _LogoFile = "AppLogo.png";

        public string LogoFile
        {
            get { return _LogoFile; }
            set
            {
                if (string.Equals(_LogoFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _LogoFile = value;
                OnPropertyChanged(nameof(LogoFile));
            }
        }

        private ICommand _ExternalLoginCommand;

        public ICommand ExternalLoginCommand
        {
            get { return _ExternalLoginCommand; }
            private set
            {
                if (Equals(_ExternalLoginCommand, value))
                {
                    return;
                }

                _ExternalLoginCommand = value;
                OnPropertyChanged(nameof(ExternalLoginCommand));
            }
        }

        public event EventHandler HelpClicked;
        private bool _ShowLogo = true;

        public bool ShowLogo
        {
            get { return _ShowLogo; }
            set
            {
                if (_ShowLogo == value)
                {
                    return;
                }

                _ShowLogo = value;
                OnPropertyChanged(nameof(ShowLogo));
            }
        }

        public SelectCustomerViewModel()
        {
            // Settings are loaded first, so UserData.CustomerID and CustomerAlias hold saved
            // values before CustomerNumber is filled from them.
            UserData.LoadSettings();
            LoadCustomerCommand = new Command(LoadCustomer);
            HelpCommand = new ClickCommand(() => { HelpClicked?.Invoke(this, null); });
            CustomerNumber = ConfigService.GetCustomerIDOrCustomerAlias(UserData.CustomerID, UserData.CustomerAlias);
        }

        private ICommand _LoadCustomerCommand;

        public ICommand LoadCustomerCommand
        {
            get { return _LoadCustomerCommand; }
            private set
            {
                if (Equals(_LoadCustomerCommand, value))
                {
                    return;
                }

                _LoadCustomerCommand = value;
                OnPropertyChanged(nameof(LoadCustomerCommand));
            }
        }

        private ICommand _HelpCommand;

        public ICommand HelpCommand
        {
            get { return _HelpCommand; }
            private set
            {
                if (Equals(_HelpCommand, value))
                {
                    return;
                }

                _HelpCommand = value;
                OnPropertyChanged(nameof(HelpCommand));
            }
        }

        /// <summary>
        /// False for null, empty or whitespace-only input; for example, "  " disables loading.
        /// </summary>
        public bool LoadCustomerEnabled => !string.IsNullOrWhiteSpace(CustomerNumber);

        private string _CustomerNumber;

        public string CustomerNumber
        {
            get { return _CustomerNumber; }
            set
            {
                if (string.Equals(_CustomerNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CustomerNumber = value;
                OnPropertyChanged(nameof(CustomerNumber));
                // LoadCustomerEnabled depends on CustomerNumber, so it is announced again with
                // each change and a bound enabled state follows typing.
                OnPropertyChanged(nameof(LoadCustomerEnabled));
            }
        }

        /// <summary>
        /// The awaited lookups throw into the catch below, and callers cannot await completion. The
        /// checks run in order (connectivity, version gate, non-blank number), and the last two
        /// return without raising any event.
        /// </summary>
        public async void LoadCustomer()
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                IsBusy = false;
                DispatchLoginFailed(L.T("No internet connection"));
                return;
            }

            // A blocked version starts a fresh version check instead of a lookup, and IsBusy is
            // left untouched.
            if (!VersionCheckBase.Instance.CanLogin)
            {
                VersionCheckBase.Instance.ForceCheck();
                return;
            }

            if (!LoadCustomerEnabled)
            {
                return;
            }

            IsBusy = true;

            // The entry is normalized and saved before any lookup, so it stays saved even if no
            // config is found; for example, " Cust12 " is stored and looked up as "cust12".
            var customerId = CustomerNumber?.ToLower().Trim();
            UserData.CustomerID = customerId;
            UserData.SaveSettings();

            try
            {
                var configService = new ConfigService();
                var config = await configService.GetConfigForCustomerIdAsync(customerId);

                if (config == null)
                {
                    //there was no customer with this id, try to see if be are matching on alias
                    config = await configService.GetConfigForCustomerAliasAsync(customerId);
                }
                // Neither lookup matched, so busy is cleared before reporting and the screen is
                // usable again.
                if (config == null)
                {
                    IsBusy = false;
                    DispatchLoginFailed(L.T("Customer number not recognized."));
                    return;
                }

                LoadConfig(config);
            }
            catch (Exception e)
            {
                // Any exception from either lookup or from LoadConfig ends here with a fixed
                // could-not-contact message.
                OnLoadFailed(e, null);
            }
        }

        public void DispatchCustomerLoaded()
        {
            CustomerLoaded?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<string> LoginFailed;

        /// <summary>
        /// Reports the same fixed message whatever the exception.
        /// </summary>
        private void OnLoadFailed(Exception e, System.Xml.Linq.XElement x)
        {
            IsBusy = false;
            DispatchLoginFailed(L.T("Dalux could not be contacted"));
        }

        /// <summary>
        /// When offline, the no-connection text replaces the passed message; LoginFailed carries
        /// the final text to the view.
        /// </summary>
        protected void DispatchLoginFailed(string message)
        {
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                message = L.T("No connection");
            }

            LoginFailed?.Invoke(this, message);
        }
    }
}
