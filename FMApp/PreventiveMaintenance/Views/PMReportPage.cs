/*
 * Shows a preventive maintenance report for a ticket or work order and turns the view model's
 * events into navigation, popups and phone or mail actions. The constructor subscribes to the
 * contact, edit, toolbar and QR-stop events, then binds the view model to the page. Reply opens a
 * bottom sheet of the view model's action names unless an outbox update is pending. Tapping a
 * contact offers mail, call or SMS, depending on which contact details are usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using FMApp.Common.Controls;
using FMApp.Common.Views;
using FMApp.PreventiveMaintenance.ViewModels;
using FM.Common.Views;
using FM.PreventiveMaintenance.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public class PMReportPage : FMAppReportPage
    {
        /// <summary>
        /// Typed reference to the base ViewModel, so Ticket and WorkOrder can be reached without
        /// casting each time.
        /// </summary>
        PMReportViewModel PMViewModel;

        /// <summary>
        /// This page expects a PMReportViewModel with a Ticket or WorkOrder to work off of.
        /// </summary>
        public PMReportPage(PMReportViewModel item) : base(item)
        {
            // The cast throws if the base ViewModel is not a PMReportViewModel.
            PMViewModel = (PMReportViewModel)ViewModel;
            PMViewModel.ContactLineClicked += ContactLineTapped;
            PMViewModel.EditClicked += EditClicked;
            PMViewModel.RefreshToolbar += OnRefreshToolbar;
            PMViewModel.QrStopClicked += QrStopClicked;
            this.SetViewModel(PMViewModel);
        }

        private void QrStopClicked(object sender, EventArgs e)
        {
            // Passes the action's display name, the same string form the bottom sheet buttons hand
            // to Action.
            ViewModel.PerformAction(this, WorkOrderUtilities.GetDisplayName(WorkOrderMobileAction.QrStop));
        }

        void OnRefreshToolbar(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, and toolbar items must be changed on the
            // main thread.
            Device.BeginInvokeOnMainThread(ResetToolbar);

        }

        public override async void ViewModel_ReplyClicked(object sender, EventArgs e)
        {
            // While an update waits in the outbox, no new action is offered; the user only gets a
            // message.
            if (ViewModel.HasOutboxItem)
            {
                ViewModel.Message = L.T("The task has an update in the outbox.");
                return;
            }

            List<BottomSheetButton> options = new List<BottomSheetButton>();

            var actions = ViewModel.Actions;

            foreach (var viewModelAction in actions)
            {
                // The icon, tint and secondary flag are looked up from the action's display name.
                var actionImage = WorkOrderUtilities.DisplayNameToImage(viewModelAction);
                options.Add(new BottomSheetButton
                {
                    ImageSource = actionImage.ImageSource,
                    IsSecondary = actionImage.Secondary,
                    Text = viewModelAction,
                    TintColor = actionImage.ImageColor,

                    // The command that will be executed when tapped
                    ButtonCommand = new Command(() =>
                    {
                        // Each lambda captures its own foreach variable, so every button runs the
                        // action it shows.
                        Action(viewModelAction);
                    })
                });
            }

            await Navigation.PushPopupAsync(new BottomSheet(options));
        }

        async void EditClicked(object sender, EventArgs e)
        {
            // The ticket editor opens only when there is a ticket and no work order; if both are
            // set, the work order editor wins.
            if (PMViewModel.Ticket != default(TicketMobile) && PMViewModel.WorkOrder == default(WorkOrderMobile))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var editTicketPage = new EditTicketPage((((PMReportViewModel)ViewModel).Ticket));
                    // Once the ticket is deleted, this report page is popped because it has
                    // nothing left to show.
                    editTicketPage.DeleteCompleted += OnTicketDeleted;
                    await Navigation.PushModalAsync(new ExtendedNavigationPage(editTicketPage));
                });
            }
            else
            {
                await Navigation.PushModalAsyncFixed(
                    new ExtendedNavigationPage(new EditWorkOrderPage((((PMReportViewModel)ViewModel).WorkOrder),
                        action: WorkOrderMobileAction.Edit)));
            }
        }

        void OnTicketDeleted(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => { Navigation.PopAsyncFixed(); });
        }

        async void ContactLineTapped(object sender, MobileContactPerson contactPerson)
        {
            string title = contactPerson.Name;

            List<string> options = new List<string>();

            // A field such as "12 34 / abc" is split on the slash, and the first trimmed part that
            // parses is kept, here "12 34". If no part parses, the number becomes empty, which
            // hides Call and SMS. This rewrites the contact object itself.
            if (!string.IsNullOrEmpty(contactPerson.PhoneNumber) && contactPerson.PhoneNumber.Contains("/") && contactPerson.PhoneNumber.Contains(" "))
            {
                var firstNumber = contactPerson.PhoneNumber.Split('/').Select(s => s.Trim()).FirstOrDefault(s => IsPhoneNumber(s));
                contactPerson.PhoneNumber = firstNumber ?? "";
            }

            if (!string.IsNullOrEmpty(contactPerson.Email))
                options.Add(L.T("Send message to reporter"));

            // Call and SMS are offered only for a number that passes IsPhoneNumber.
            if (!string.IsNullOrEmpty(contactPerson.PhoneNumber) && IsPhoneNumber(contactPerson.PhoneNumber))
            {
                options.Add(L.T("Call"));
                options.Add(L.T("Send SMS"));
            }

            var option = await DisplayActionSheet(title, L.T("Cancel"), null, options.ToArray());
            // The choice is matched against the same translated labels; Cancel or dismissing the
            // sheet matches none of them.
            if (option == L.T("Call"))
            {
                CallPhoneNumber(contactPerson.PhoneNumber);
            }
            else if (option == L.T("Send message to reporter"))
            {
                SendMail(contactPerson.Email);
            }
            else if (option == L.T("Send SMS"))
            {
                SMSPhoneNumber(contactPerson.PhoneNumber);
            }
        }

        public static bool IsPhoneNumber(string number)
        {
            // Strips plus signs, spaces and slashes, then requires a whole long. For example, "+47
            // 22 33" becomes "472233" and passes, while "22-33" fails.
            number = number.Replace("+", "").Replace(" ", "").Replace("/", "");
            long res;
            return long.TryParse(number, out res);
        }

        async void SendMail(string email)
        {
            var page = new EditWorkOrderActionPage(WorkOrderMobileAction.Email, PMViewModel.WorkOrder, PMViewModel.Ticket);
            // When the page needs no navigation, the action has already been handled, so only a
            // confirmation is shown.
            if (page.PushToNavigation)
                await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(page));
            else
            {
                await DisplayAlert(L.T("Action executed"), "", "OK");
            }
        }

        void SMSPhoneNumber(string phoneNumber)
        {
            // The number goes into the URI exactly as stored, after any splitting above.
            Device.OpenUri(new Uri("sms:" + phoneNumber));
        }

        void CallPhoneNumber(string phoneNumber)
        {
            Device.OpenUri(new Uri("tel:" + phoneNumber));
        }
    }
}
