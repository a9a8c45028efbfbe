/*
 * Shows a popup with a contact's email and phone number, plus buttons that hand mailto, sms or tel
 * URIs to the OS. The constructor sets the view model as binding context and subscribes to its
 * cancel event, which closes the popup. It then builds the XAML controls, and only after that does
 * SetupUI fill them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Common.Utilities;
using Common.Extensions;

namespace Common.Views
{
    public partial class ContactPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ContactPopupViewModel ViewModel;

        public ContactPopupPage(ContactPopupViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;

            ViewModel.OnCancelPressed += ViewModel_CancelClicked;

            InitializeComponent();

            // Must follow InitializeComponent, because SetupUI writes to UserLabel and Container.
            SetupUI();
        }

        void ViewModel_CancelClicked(object sender, EventArgs e)
        {
            Navigation.PopPopupAsyncFixed(true);
        }

        private void SetupUI()
        {
            string userInfo = "";
            List<Button> buttons = new List<Button>();

            if (!String.IsNullOrEmpty(ViewModel.contactPerson.Email))
            {
                userInfo += "Email: " + ViewModel.contactPerson.Email;

                // The command reads the email again when the button is pressed, not when it is
                // created.
                var sendMailButton = new Button { Text = "Send mail", Command = new Command(() => SendMail(ViewModel.contactPerson.Email)), TextColor = CalbedexUtil.CalbedexGreenColor };

                buttons.Add(sendMailButton);
            }

            // With only a phone number, the label text begins with a line break.
            if (!String.IsNullOrEmpty(ViewModel.contactPerson.PhoneNumber))
            {
                userInfo += "\nTlf: " + ViewModel.contactPerson.PhoneNumber;

                var callPhoneButton = new Button { Text = "Ring op", Command = new Command(() => CallPhoneNumber(ViewModel.contactPerson.PhoneNumber)), TextColor = CalbedexUtil.CalbedexGreenColor };

                var sendSMSButton = new Button { Text = "Send SMS", Command = new Command(() => SMSPhoneNumber(ViewModel.contactPerson.PhoneNumber)), TextColor = CalbedexUtil.CalbedexGreenColor };

                buttons.Add(callPhoneButton);
                buttons.Add(sendSMSButton);
            }

            // The label and button changes are marshalled onto the main thread so they run on the
            // UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserLabel.Text = userInfo;

                foreach (var b in buttons)
                {
                    b.BackgroundColor = Color.Transparent;
                    b.TextColor = CalbedexUtil.CalbedexGreenColor;
                    b.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    b.HorizontalOptions = LayoutOptions.FillAndExpand;
                    Container.Children.Add(b);
                }
            });
        }

        /// <summary>
        /// Each launcher joins the raw value to its scheme with no escaping, and the OS picks the
        /// app that opens it.
        /// </summary>
        private void SendMail(string email)
        {
            Device.OpenUri(new Uri("mailto:" + email));
        }

        private void SMSPhoneNumber(string phoneNumber)
        {
            Device.OpenUri(new Uri("sms:" + phoneNumber));
        }

        private void CallPhoneNumber(string phoneNumber)
        {
            Device.OpenUri(new Uri("tel:" + phoneNumber));
        }
    }

}
