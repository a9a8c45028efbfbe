/*
 * Login screen model. After the base login step it signs into the service with the stored auth,
 * caches the returned user and then reports completion. Failures all go through one path, which
 * swaps in a no-connection message when offline. Changing customer is shown, and its command only
 * raises ChangeCustomerClicked; try-demo and sign-up are off, with no action and no page.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using System;
using System.Threading.Tasks;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class LoginViewModel : LoginViewModelBase
    {
        public override bool ShowChangeCustomer { get; } = true;

        public override bool ShowTryDemo { get; }

        public override bool ShowSignUp { get; }

        public override string LogoFile { get; }

        public override string DaluxIDEndpoint => WS.IDEndpoint;

        public override string ExternalLoginCallbackUrl => LoginAuthenticator.GetCallbackUrl("daluxfm");

        public override string HelpVideosURL { get; }

        public LoginViewModel()
        {
            ChangeCustomerCommand = new ClickCommand(() => { ChangeCustomerClicked?.Invoke(this, null); });
        }

        public event EventHandler ChangeCustomerClicked;

        protected override Page GetSignUpPage()
        {
            return null;
        }

        protected override string ParseEmail()
        {
            // Email can not have uppercase characters, so to avoid error, we convert automatically
            return Email?.ToLower()?.Trim();
        }

        protected override void PerformTryDemo()
        {
        }

        /// <summary>
        /// Errors from the service callback are moved to the main thread before busy is cleared; an
        /// exception thrown while starting the call is handled right here. On success the flow
        /// continues in LoginUser.
        /// </summary>
        protected override void OnLoginCompleted()
        {
            try
            {
                WS.S.BeginLoginWithIdAuth(UserData.Auth, (e, x) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                        DispatchLoginFailed(e.Message);
                    });
                }, LoginUser);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                DispatchLoginFailed(ex.Message);
            }
        }

        public void LoginUser(UserMobile user)
        {
            UserCache.SetUser(user.Email, WS.CustomerID);
            UserCache.Instance.UpdateUser(user);

            // Cache initialization runs in the background, and login completes without waiting for
            // it; only a faulted task reaches DaluxUtil.ReportError.
            Task.Run(() => { UserCache.Instance.Initialize(); })
                .ContinueWith(DaluxUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted);

            IsBusy = false;
            InvokeLoginCompleted();
        }

        protected void DispatchLoginFailed(string message)
        {
            // When offline, the no-connection text replaces whatever message the failure carried.
            if (!DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                message = L.T("No connection");
            }

            HandleLoginFailed(message);
        }
    }
}
