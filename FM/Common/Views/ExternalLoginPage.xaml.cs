/*
 * Hosts an external sign-in page in a web view and turns its result into a login. After each
 * navigation, the page strips the query string from the URL. If the host belongs to one of two
 * service domains, it marks the view model as processing and runs the page script getAuth(). The
 * script result, with its quotes removed, goes to the view model as a token. AuthReceived is
 * passed on as LoginComplete, while LoginFailed or an empty script result shows an alert on the
 * main thread.
 */
using FM.Common.Models;
using FM.Common.ViewModels;
using Common.Utilities;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalLoginPage : ContentPage
    {       
        ExternalLoginViewModel ViewModel;

        public event EventHandler LoginComplete;

        public ExternalLoginPage(string pageTitle)
        {            
            ViewModel = new ExternalLoginViewModel();       
            ViewModel.AuthReceived += ViewModel_AuthReceived;
            ViewModel.LoginFailed += ViewModel_LoginFailed;
            BindingContext = ViewModel;
            InitializeComponent();            
            Title = pageTitle;            
            webView.Source = DaluxFmSettings.Instance.ExternalLoginUrl;
            webView.Navigated += WebView_Navigated;            
            webView.JavascriptResultReceived += WebView_JavascriptResultReceived;
        }

        private void ViewModel_LoginFailed(object sender, string msg)
        {
            // The alert is marshalled to the main thread so it can show no matter which thread
            // raised the failure.
            Device.BeginInvokeOnMainThread(() => {
                DisplayAlert(L.T("Login failed"), msg, "OK");                
            });
        }

        private void WebView_JavascriptResultReceived(object sender, string value)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                // Removes every double quote, so a result of "abc" including its quotes becomes
                // abc before it is handed over as the token.
                value = value.Replace("\"", "");
                ViewModel.TokenReceived(value);
            }
            else
            {
                ViewModel_LoginFailed(this, "User could not be logged in");
            }
        }       

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, true);
            string url = e.Url;
            if (url.IndexOf("?") > 0)
            {
                int q = url.IndexOf("?");
                url = url.Substring(0, q);
            }

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (IsServiceHost(uri.Host, "auth-host.example") || IsServiceHost(uri.Host, "portal-host.example")))
            {
                ViewModel.IsProcessing = true;
                webView.ExecuteJavascript("getAuth()");
            }                                                
        }

        private static bool IsServiceHost(string host, string domain)
        {
            // Accepts the domain itself or any subdomain. The leading dot stops a host such as
            // xauth-host.example from matching.
            return host.Equals(domain, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        private void ViewModel_AuthReceived(object sender, EventArgs e)
        {
            // Raised with null event args.
            this.LoginComplete?.Invoke(this, null);        
        }
    }
}
