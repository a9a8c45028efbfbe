/*
 * Runs a customer-number entry screen whose state lives in the injected view model, and answers
 * that model's login-failure and help events with alerts or an action sheet. A customer is loaded
 * from the typed number through the entry's button, or from a QR code: a scan page is pushed, and
 * the scanned customer id is copied into the model and loaded before the page is popped. Size
 * changes toggle the logo and limit the entry width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using FM.Common.Models;
using FM.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCustomerPage : ContentPage
    {
        SelectCustomerViewModel ViewModel;

        public SelectCustomerPage(SelectCustomerViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;
            ViewModel.LoginFailed += ViewModel_LoginFailed;
            ViewModel.HelpClicked += ViewModel_HelpClicked;

            InitializeComponent();
            // Focus is requested after InitializeComponent because the named entry field is only
            // assigned there.
            CustomerNumberEntry.Focus();
        }

        private void ViewModel_LoginFailed(object sender, string message)
        {
            // The alert is marshalled to the main thread because the event may be raised off it.
            Device.BeginInvokeOnMainThread(() => DisplayAlert("", message, L.T("OK")));
        }

        private void CustomerNumberEntry_OnButtonClicked(object sender, EventArgs e)
        {
            ViewModel.LoadCustomer();
        }


        async void ViewModel_HelpClicked(object sender, EventArgs e)
        {
            var helpVideosText = L.T("Help videos");
            var aboutText = L.T("About");
            var buttons = new List<string> { helpVideosText, aboutText };
            
            // DisplayActionSheet returns the chosen button's text, so the result is compared with
            // the same label strings passed in; Cancel or dismissal matches neither branch.
            var result = await DisplayActionSheet(L.T("Need help?"), L.T("Cancel"), null, buttons.ToArray());
            if (result == helpVideosText)
            {
                Utilities.OpenSupport();
            }
            else if (result == aboutText)
            {
                await DisplayAlert(L.T("About"), Utilities.GetAppDetails(), L.T("OK"));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var isPortrait = height > width;

            // The logo shows in portrait on any device, but in landscape only on tablets; e.g.
            // 800x400 on a phone hides it.
            ViewModel.ShowLogo = isPortrait || Device.Idiom == TargetIdiom.Tablet;

            // At 320 or narrower, -1 clears the fixed width and the container fills the screen;
            // wider screens get a centred 320-wide column, e.g. a width of 768 still gives 320.
            if (width <= 320)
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

        void OnImageTapped(object sender, EventArgs args)
        {
            var untranslated = "";
            if (Language.UntranslatedKeys.Any())
            {
                // The join puts the bullet only between keys, so the first key has none; e.g. keys
                // A and B give "A\n●B".
                untranslated = string.Join("\n●", Language.UntranslatedKeys);
                untranslated = "\n\nUntranslated:\n" + untranslated;
            }

            var version = VersionCheckBase.AppVersion;
            DisplayAlert("Version", $"Du bruger version {version} af appen." + untranslated, "OK");
        }


        private async void OnScanQRClicked(object sender, EventArgs args)
        {
            // Without camera permission, the scan page is never opened.
            var permitted = await PermissionUtil.RequestPermission(Permission.Camera);
            if (!permitted)
            {
                await DisplayAlert(L.T("Camera permission needed"), L.T("Camera permission needed in order to scan QR code."), L.T("OK"));
                return;
            }
            var options = new ScanQRPageOptions
            {
                InfoText = L.T("Scan a valid QR-code to retrieve customer name"),
                ShowManualButton = false
            };
            var scanpage = new ScanQRPage(QRObject.Parse, options);
            scanpage.QRScanned += Scanpage_QrScanned;
            await Navigation.PushAsyncFixed(scanpage, true);

        }

        private void Scanpage_QrScanned(object sender, object qrResult)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The handler detaches itself first, so a repeat scan event from the same page
                // does not load the customer again.
                if (sender is ScanQRPage)
                {
                    (sender as ScanQRPage).QRScanned -= Scanpage_QrScanned;

                }
                var result = qrResult as QRObject;
                // The scanned id replaces the model's number, then the same load as the entry
                // button runs before the scan page is popped.
                ViewModel.CustomerNumber = result.CustomerId;
                ViewModel.LoadCustomer();
                await Navigation.PopAsyncFixed(true);
            });
        }
    }
}
