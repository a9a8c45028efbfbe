/*
 * A login screen without a navigation bar. Its logo, e-mail and password fields, login button,
 * spinner and change-customer link are bound to a LoginViewModelBase. The fields write back
 * two-way and are disabled while the view model is busy. Finishing the e-mail field moves focus to
 * the password field, and finishing the password runs LoginCommand as the button would. When the
 * view model raises LoginFailed, the page shows its message in an alert on the main thread.
 */
using Xamarin.Forms;
using Common.Converters;
using Common.Utilities;
using Common.ViewModels;

namespace Common.Views
{
    public class LoginPage : ContentPage
    {
        readonly LoginViewModelBase ViewModel;

        public LoginPage(LoginViewModelBase viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            ViewModel.LoginFailed += ViewModel_LoginFailed;

            var logo = new Image { HeightRequest = 20 };
            logo.SetBinding(Image.SourceProperty, nameof(LoginViewModelBase.LogoFile));

            var email = new Entry { AutomationId = "EntryEmail", Placeholder = L.T("E-mail"), Keyboard = Keyboard.Email };
            // TwoWay makes typing update the view model's Email, which the login command reads
            // from there.
            email.SetBinding(Entry.TextProperty, nameof(LoginViewModelBase.Email), BindingMode.TwoWay);
            // NegateBooleanConverter locks both fields while IsBusy is true, so the credentials
            // cannot change during a login attempt.
            email.SetBinding(IsEnabledProperty, nameof(LoginViewModelBase.IsBusy), converter: new NegateBooleanConverter());

            var password = new Entry { AutomationId = "EntryPassword", Placeholder = L.T("Password"), IsPassword = true };
            password.SetBinding(Entry.TextProperty, nameof(LoginViewModelBase.Password), BindingMode.TwoWay);
            password.SetBinding(IsEnabledProperty, nameof(LoginViewModelBase.IsBusy), converter: new NegateBooleanConverter());
            email.Completed += (sender, e) => password.Focus();
            // Executes the command directly with a null parameter, through a null-conditional
            // call, so a missing command does nothing.
            password.Completed += (sender, e) => ViewModel.LoginCommand?.Execute(null);

            var login = new Button { AutomationId = "ButtonLogin", Text = L.T("Log in") };
            login.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.LoginCommand));
            // The button's enabled state follows LoginEnabled from the view model.
            login.SetBinding(IsEnabledProperty, nameof(LoginViewModelBase.LoginEnabled));

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LoginViewModelBase.IsBusy));

            var changeCustomer = new Button { Text = L.T("Change customer"), BackgroundColor = Color.Transparent, TextColor = CalbedexUtil.CalbedexGreenColor };
            changeCustomer.SetBinding(Button.CommandProperty, nameof(LoginViewModelBase.ChangeCustomerCommand));
            // The link is shown only when ShowChangeCustomer is true. Its command comes from the
            // view model like the other controls.
            changeCustomer.SetBinding(IsVisibleProperty, nameof(LoginViewModelBase.ShowChangeCustomer));

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0),
                Children = { logo, email, password, login, activityIndicator, changeCustomer }
            };
        }

        void ViewModel_LoginFailed(object sender, string message)
        {
            // The event can be raised from any thread, so the alert is posted to the main thread
            // before DisplayAlert touches the UI.
            Device.BeginInvokeOnMainThread(() => DisplayAlert(L.T("Login failed"), message, L.T("OK")));
        }
    }
}
