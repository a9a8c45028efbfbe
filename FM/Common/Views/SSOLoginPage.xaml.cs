/*
 * Sign-in page code-behind that binds to the supplied view model and reacts to its events with
 * alerts, navigation or login completion. External login pushes a separate page; when that page
 * reports completion, it is popped and the view model's LoginWithDaluxId runs. Accepted
 * credentials lead to completion only if the version check allows login. Layout adapts on resize,
 * and tapping the image shows the app version with any untranslated keys.
 */
using System;
using Common.Extensions;
using Common.Utilities;
using FM.Common.ViewModels;
using FM.Common.Models;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSOLoginPage : ContentPage
    {
        private SSOLoginViewModel ViewModel;

        public SSOLoginPage(SSOLoginViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;

            ViewModel.LoginCredentialsAccepted += ViewModel_LoginSucceeded;
            ViewModel.LoginFailed += ViewModel_LoginFailed;
            ViewModel.ForgotPasswordChanged += ViewModel_ForgotPasswordChanged;
            ViewModel.ExternalLoginClicked += ViewModel_ExternalLoginClicked;

            InitializeComponent();
        }

        private void ViewModel_ExternalLoginClicked(object sender, EventArgs e)
        {
            var ep = new ExternalLoginPage(DaluxFmSettings.Instance.ExternalLoginButtonText);
            // The handler is attached before the page is pushed, so completion reported by the
            // external page is caught.
            ep.LoginComplete += ExternalLoginPage_LoginComplete;

            Navigation.PushAsyncFixed(ep);
        }

        private void ExternalLoginPage_LoginComplete(object sender, EventArgs e)
        {
            // Popping the page and starting the login run on the main thread, whatever thread
            // raised the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsyncFixed();

                ViewModel.LoginWithDaluxId();
            });
        }

        private void ViewModel_ForgotPasswordChanged(object sender, string s)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(L.T("Forgot password"), s, "OK");
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The logo is hidden only on a phone in landscape: a phone at 800×400 gets false, and
            // a tablet at the same size gets true.
            var isTabletOrPortrait = height > width || Device.Idiom == TargetIdiom.Tablet;
            ViewModel.ShowLogo = isTabletOrPortrait;

            // At a width of 320 or less the entry column drops its fixed width (-1 leaves
            // WidthRequest unset) and fills the screen. Width 300 fills, while width 400 gets a
            // centered column 320 wide.
            if(width <= 320)
            {
                EntryContainer.WidthRequest = -1;
                EntryContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                EntryContainer.WidthRequest = 320;
                EntryContainer.HorizontalOptions = LayoutOptions.Center;
            }           
        }

        private void ViewModel_LoginFailed(object sender, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("", message, L.T("OK"));
            });
        }

        private void ViewModel_LoginSucceeded(object sender, object e)
        {
            LoginCompleted();
        }

        private void LoginCompleted()
        {
            // When the version check forbids login, the busy flag is cleared so the page leaves
            // its busy state instead of finishing.
            if (VersionCheckBase.Instance.CanLogin)
                ViewModel.DispatchLoginComplete();
            else
                ViewModel.IsBusy = false;
        }

        private void Email_Completed(object sender, EventArgs e)
        {
            PasswordEntry.Focus();
        }

        private void Password_Completed(object sender, EventArgs e)
        {
            PasswordEntry.Unfocus();
            ViewModel.PerformLogin();
        }

        private void OnImageTapped(object sender, EventArgs args)
        {
            string untranslated = "";
            if (Language.UntranslatedKeys.Any())
            {
                // Keys ["a","b"] give "a\n●b", so the separator puts a bullet before every key but
                // the first.
                untranslated = string.Join("\n●", Language.UntranslatedKeys);
                untranslated = $"\n\nUntranslated:\n{untranslated}";
            }

            var version = VersionCheckBase.AppVersion;
            DisplayAlert("Version", $"Du bruger version {version} af appen.{untranslated}", "OK");
        }
    }
}
