/*
 * Drives a login screen: it holds the entered e-mail and password, localized labels and commands,
 * and reports outcomes through events rather than navigating itself. Login is a two-stage chain:
 * PerformLogin gets an auth token from the identity server and stores and saves it in UserData,
 * then LoginWithDaluxId exchanges that token with the service for a user, and LoginUser caches the
 * user and raises the accepted and complete events. IsBusy is set at the start of each stage and
 * cleared on each success and failure path shown; since it gates LoginEnabled, PerformLogin
 * refuses to start while a login is running. Failure and forgot-password messages are localized
 * strings passed through events.
 */
using System;

using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using DaluxID.ClientLib.Portable;
using FM.Common.Models;
using FM.Service;
using static FM.Service.WS;
using Xamarin.Forms;
using FM.Common.Caching;

namespace FM.Common.ViewModels
{
    public class SSOLoginViewModel : ViewModelBase
    {
        public SSOLoginViewModel()
        {
            // Labels are filled and saved user settings loaded before any command exists, so
            // nothing can trigger a login first.
            UpdateLanguage();
            UserData.LoadSettings();

            LoginCommand = new ClickCommand(PerformLogin);
            ForgotPasswordCommand = new ClickCommand(ForgotPassword);
            // Change-customer and external-login only raise events; the subscribing view decides
            // what follows.
            ChangeCustomerCommand = new ClickCommand(() => { ChangeCustomerClicked?.Invoke(this, null); });
            ExternalLoginCommand = new ClickCommand(() => { ExternalLoginClicked?.Invoke(this, null); });

        }

        ICommand _LoginCommand;
        public ICommand LoginCommand
        {
            get { return _LoginCommand; }
            private set
            {
                // Setters are private, so the commands are fixed after construction; the equality
                // guard avoids a redundant notification.
                if (System.Object.Equals(_LoginCommand, value))
                    return;
                _LoginCommand = value;
                OnPropertyChanged("LoginCommand");
            }
        }
        ICommand _ForgotPasswordCommand;
        public ICommand ForgotPasswordCommand
        {
            get { return _ForgotPasswordCommand; }
            private set
            {
                if (System.Object.Equals(_ForgotPasswordCommand, value))
                    return;
                _ForgotPasswordCommand = value;
                OnPropertyChanged("ForgotPasswordCommand");
            }
        }
        ICommand _ChangeCustomerCommand;
        public ICommand ChangeCustomerCommand
        {
            get { return _ChangeCustomerCommand; }
            private set
            {
                if (System.Object.Equals(_ChangeCustomerCommand, value))
                    return;
                _ChangeCustomerCommand = value;
                OnPropertyChanged("ChangeCustomerCommand");
            }
        }

        ICommand _ExternalLoginCommand;
        public ICommand ExternalLoginCommand
        {
            get { return _ExternalLoginCommand; }
            private set
            {
                if (System.Object.Equals(_ExternalLoginCommand, value))
                    return;
                _ExternalLoginCommand = value;
                OnPropertyChanged("ExternalLoginCommand");
            }
        }

        public event EventHandler LoginComplete;
        public event EventHandler LoginCredentialsAccepted;
        /// <summary>
        /// LoginFailed and ForgotPasswordChanged carry a localized message ready for display.
        /// </summary>
        public event EventHandler<string> LoginFailed;
        public event EventHandler<string> ForgotPasswordChanged;
        public event EventHandler ExternalLoginClicked;
        public event EventHandler ChangeCustomerClicked;

        string _CustomerNumberPlaceholder;

        public string CustomerNumberPlaceholder
        {
            get
            {
                return _CustomerNumberPlaceholder;
            }
            set
            {
                if (string.Equals(_CustomerNumberPlaceholder, value, StringComparison.Ordinal))
                    return;
                _CustomerNumberPlaceholder = value;
                OnPropertyChanged("CustomerNumberPlaceholder");
            }
        }

        string _EmailPlaceholder;

        public string EmailPlaceholder
        {
            get
            {
                return _EmailPlaceholder;
            }
            set
            {
                if (string.Equals(_EmailPlaceholder, value, StringComparison.Ordinal))
                    return;
                _EmailPlaceholder = value;
                OnPropertyChanged("EmailPlaceholder");
            }
        }
        string _PasswordPlaceholder;

        public string PasswordPlaceholder
        {
            get
            {
                return _PasswordPlaceholder;
            }
            set
            {
                if (string.Equals(_PasswordPlaceholder, value, StringComparison.Ordinal))
                    return;
                _PasswordPlaceholder = value;
                OnPropertyChanged("PasswordPlaceholder");
            }
        }
        string _LoginPlaceholder;

        public string LoginPlaceholder
        {
            get
            {
                return _LoginPlaceholder;
            }
            set
            {
                if (string.Equals(_LoginPlaceholder, value, StringComparison.Ordinal))
                    return;
                _LoginPlaceholder = value;
                OnPropertyChanged("LoginPlaceholder");
            }
        }

        string _ContinuePlaceholder;

        public string ContinuePlaceholder
        {
            get
            {
                return _ContinuePlaceholder;
            }
            set
            {
                if (string.Equals(_ContinuePlaceholder, value, StringComparison.Ordinal))
                    return;
                _ContinuePlaceholder = value;
                OnPropertyChanged("ContinuePlaceholder");
            }
        }
        string _ChangeCustomerNumberLabel;

        public string ChangeCustomerNumberLabel
        {
            get
            {
                return _ChangeCustomerNumberLabel;
            }
            set
            {
                if (string.Equals(_ChangeCustomerNumberLabel, value, StringComparison.Ordinal))
                    return;
                _ChangeCustomerNumberLabel = value;
                OnPropertyChanged("ChangeCustomerNumberLabel");
            }
        }
        string _ForgotPasswordLabel;

        public string ForgotPasswordLabel
        {
            get
            {
                return _ForgotPasswordLabel;
            }
            set
            {
                if (string.Equals(_ForgotPasswordLabel, value, StringComparison.Ordinal))
                    return;
                _ForgotPasswordLabel = value;
                OnPropertyChanged("ForgotPasswordLabel");
            }
        }

        string _Email = null;
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if (string.Equals(this._Email, value, StringComparison.Ordinal))
                    return;
                this._Email = value;

                // When changing email we want to check the login button
                // and the email validity
                OnPropertyChanged("Email");
                OnPropertyChanged("LoginEnabled");
                OnPropertyChanged("IsValidEmail");
            }
        }

        public bool IsValidEmail
        {
            get
            {
                // A loose check: non-blank and containing both "@" and "." in any order, so
                // "a.b@c" passes and "ab@c" fails.
                if (string.IsNullOrWhiteSpace(Email))
                    return false;
                return
                    (Email.Contains("@") && Email.Contains("."));
            }
        }

        string _Password = null;
        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                if (string.Equals(this._Password, value, StringComparison.Ordinal))
                    return;
                this._Password = value;
                OnPropertyChanged("Password");
                OnPropertyChanged("LoginEnabled");
            }
        }

        /// <summary>
        /// Defaults to the bundled app logo until a view model user changes it.
        /// </summary>
        string _LogoFile = "AppLogo.png";
        public string LogoFile
        {
            get { return _LogoFile; }
            set
            {
                if (string.Equals(this._LogoFile, value, StringComparison.Ordinal))
                    return;
                this._LogoFile = value;
                OnPropertyChanged("LogoFile");
            }
        }

        bool _ShowLogo = true;
        public bool ShowLogo
        {
            get { return _ShowLogo; }
            set
            {
                if (this._ShowLogo == value)
                    return;
                this._ShowLogo = value;
                OnPropertyChanged("ShowLogo");
            }
        }

        public bool LoginEnabled
        {
            get
            {
                // Whitespace-only e-mail or password still counts as filled here, unlike in
                // IsValidEmail.
                return !IsBusy && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);
            }
        }

        /// <summary>
        /// Passed straight through from the shared settings; these raise no change notifications,
        /// so the view sees their values at binding time.
        /// </summary>
        public string ExternalLoginButtonText { get { return DaluxFmSettings.Instance.ExternalLoginButtonText; } }
        public string ExternalLoginText { get { return DaluxFmSettings.Instance.ExternalLoginText; } }
        public bool ShowExternalLogin { get { return DaluxFmSettings.Instance.HasExternalLogin; } }

        protected override void OnIsBusyChanged()
        {
            base.OnIsBusyChanged();
            // IsBusy is part of LoginEnabled, so each busy change must re-announce it.
            OnPropertyChanged("LoginEnabled");
        }

        //
        // This is called when we have to update the language from outside
        //
        public void UpdateLanguage()
        {
            // Each setter skips the notification when the localized text is unchanged.
            CustomerNumberPlaceholder = L.T("Customer");
            EmailPlaceholder = L.T("E-mail");
            PasswordPlaceholder = L.T("Password");
            LoginPlaceholder = L.T("Login");
            ContinuePlaceholder = L.T("Continue");
            ChangeCustomerNumberLabel = L.T("Change customer");
            ForgotPasswordLabel = L.T("Forgot password");
        }

        public void PerformLogin()
        {
            // Ignored when disabled, e.g. while a login is already running or a field is empty.
            if (!LoginEnabled) return;
            IsBusy = true;
            // On error, busy is cleared and a generic message reported; on success the token is
            // stored and saved before stage two, so it persists even if stage two fails.
            Login.GetAuth(Email, Password,     // connect to idServer
                (e) => { IsBusy = false; DispatchLoginFailed(L.T("User could not be logged in")); },
                (auth) =>   //succesfull connect
                {
                    UserData.Auth = auth;
                    UserData.SaveSettings();
                    LoginWithDaluxId();
                });

        }

        public void LoginWithDaluxId()
        {
            try
            {
                IsBusy = true;

                // Uses whatever token UserData.Auth holds. Errors reported through the callback
                // and exceptions thrown by the call itself both clear busy and report the
                // exception message.
                S.BeginLoginWithIdAuth(UserData.Auth, (e, x) => { IsBusy = false; DispatchLoginFailed(e.Message); }, LoginUser); // authenticate
            }
            catch (Exception ex)
            {
                IsBusy = false;
                DispatchLoginFailed(ex.Message);
            }
        }

        public void LoginUser(UserMobile user)
        {

            // The cache is pointed at this user's e-mail and the current customer ID before
            // UpdateUser stores the user data.
            UserCache.SetUser(user.Email, WS.CustomerID);
            UserCache.Instance.UpdateUser(user);
            // Initialization runs in the background and is not awaited; only a faulted task
            // reaches DaluxUtil.ReportError, and login completes without waiting.
            Task.Run(() => { UserCache.Instance.Initialize(); }).ContinueWith(global::Common.Utilities.DaluxUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);
            IsBusy = false;
            // Credentials-accepted is always raised before complete.
            DispatchLoginCredentialsAccepted(); DispatchLoginComplete();

        }

        public void ForgotPassword()
        {
            // Validation and connectivity are checked before any request; each failure is reported
            // through ForgotPasswordChanged without touching IsBusy.
            if (!IsValidEmail)
            {
                ForgotPasswordChanged?.Invoke(this, L.T("Please enter a valid e-mail address."));
                return;
            }

            if (!global::Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                ForgotPasswordChanged?.Invoke(this, L.T("No internet connection."));
                return;
            }

            IsBusy = true;
            Login.RequestResetPassword(
                Email,
                (e) =>
                {
                    IsBusy = false;
                    var message = L.T("An error occurred");
                    // Only a server error with result code "UnknownUser" gets a specific message;
                    // any other error, including non-server exceptions, gets the generic one.
                    if ((e as RalsaRo.RPC.BaseClient.ServerException)?.ResultCode == "UnknownUser")
                        message = L.T("Unknown user");
                    ForgotPasswordChanged?.Invoke(this, message);
                },
                () =>
                {
                    IsBusy = false;
                    ForgotPasswordChanged?.Invoke(this, L.T("You will receive an e-mail shortly with a link to reset your password."));
                });
        }

        protected void DispatchLoginFailed(string message)
        {
            // Without internet, whatever failure message was passed in is replaced by the
            // localized "No connection" text.
            if (!global::Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
                message = L.T("No connection");
            LoginFailed?.Invoke(this, message);
        }

        protected void DispatchLoginCredentialsAccepted()
        {
            LoginCredentialsAccepted?.Invoke(this, null);
        }

        /// <summary>
        /// Unlike the other dispatchers this one is public and passes EventArgs.Empty rather than
        /// null.
        /// </summary>
        public void DispatchLoginComplete()
        {
            LoginComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
