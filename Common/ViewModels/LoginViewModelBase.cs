/*
 * Base view model for a login screen. It tracks the email and password, decides when login is
 * allowed and sends the credentials for authentication. On success, the returned auth is stored
 * and saved, and the subclass's OnLoginCompleted runs. On failure, IsBusy is cleared and
 * LoginFailed carries a localised message. Subclasses supply the screen options, the sign-up page,
 * demo mode and how the typed email becomes the address that is sent.
 */
using System;
using System.Windows.Input;
using Common.Models;
using Common.Utilities;
using DaluxID.ClientLib.Portable;
using Xamarin.Forms;

namespace Common.ViewModels
{
    public abstract class LoginViewModelBase : ViewModelBase
    {
        public event EventHandler LoginComplete;

        public event EventHandler<string> LoginFailed;

        protected LoginViewModelBase()
        {
            LoginCommand = new ClickCommand(PerformLogin);
        }

        #region App specifics

        public abstract bool ShowChangeCustomer { get; }

        public abstract bool ShowTryDemo { get; }

        public abstract bool ShowSignUp { get; }

        public abstract string LogoFile { get; }

        public abstract string DaluxIDEndpoint { get; }

        public abstract string ExternalLoginCallbackUrl { get; }

        public abstract string HelpVideosURL { get; }

        protected abstract Page GetSignUpPage();

        protected abstract string ParseEmail();

        protected abstract void PerformTryDemo();

        protected abstract void OnLoginCompleted();

        #endregion

        string email;
        public string Email
        {
            get { return email; }
            set
            {
                if (email == value) return;
                email = value;
                OnPropertyChanged();
                // LoginEnabled depends on both fields and on IsBusy, so each change to them
                // announces it again.
                OnPropertyChanged(nameof(LoginEnabled));
            }
        }

        string password;
        public string Password
        {
            get { return password; }
            set
            {
                if (password == value) return;
                password = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LoginEnabled));
            }
        }

        /// <summary>
        /// An email made only of whitespace disables login, but a password made only of spaces is
        /// accepted.
        /// </summary>
        public bool LoginEnabled => !IsBusy && !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrEmpty(Password);

        public ICommand LoginCommand { get; }

        ICommand changeCustomerCommand;
        public ICommand ChangeCustomerCommand
        {
            get { return changeCustomerCommand; }
            set
            {
                if (Equals(changeCustomerCommand, value)) return;
                changeCustomerCommand = value;
                OnPropertyChanged();
            }
        }

        protected override void OnIsBusyChanged()
        {
            OnPropertyChanged(nameof(LoginEnabled));
        }

        void PerformLogin()
        {
            // The guard stops a second login while one is running, because IsBusy turns
            // LoginEnabled off.
            if (!LoginEnabled)
            {
                return;
            }
            IsBusy = true;
            // The error passed to the failure callback is ignored, so the user always sees the
            // same message.
            Login.GetAuth(ParseEmail(), Password,
                e => HandleLoginFailed(L.T("User could not be logged in")),
                auth =>
                {
                    UserData.Auth = auth;
                    UserData.SaveSettings();
                    // IsBusy stays true on success; in this class, only HandleLoginFailed clears
                    // it.
                    OnLoginCompleted();
                });
        }

        protected void InvokeLoginCompleted()
        {
            LoginComplete?.Invoke(this, EventArgs.Empty);
        }

        protected void HandleLoginFailed(string message)
        {
            IsBusy = false;
            LoginFailed?.Invoke(this, message);
        }
    }
}
