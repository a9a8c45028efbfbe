/*
 * Shows a Xamarin.Forms page where the user enters a reading for an asset's meter, with date and
 * time, beside read-only meter details. The constructor builds a view model from the asset's meter
 * and subscribes to its send and prompt events. It then makes the view model the binding context
 * and builds the form. The view model raises prompts for a high, negative or missing value; the
 * page answers with alerts, then either sends again or clears the value. On send, the page closes
 * itself and raises AddMeasurementSent.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FMApp.Assets.ViewModels;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.Service;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEnergyMeasurement : ContentPage
    {
        /// <summary>
        /// Every form entry built in GetEditItems binds to a property of this view model by name.
        /// </summary>
        public AddEnergyMeasurementViewModel ViewModel;
        /// <summary>
        /// Assigned in GetEditItems; its MaxValue is the meter's OverflowValue.
        /// </summary>
        public FloatFormEntry readingEntry;

        /// <summary>
        /// Chooses whether Close pops a modal page or a page on the navigation stack.
        /// </summary>
        private bool isModal;

        /// <summary>
        /// Raised with null event args, right after Close has started popping the page.
        /// </summary>
        public event EventHandler AddMeasurementSent;



        public AddEnergyMeasurement(AssetMobile asset, bool isModal = true)
        {

            ViewModel = new AddEnergyMeasurementViewModel(asset.Meter);
            ViewModel.SendHandler += Send_Clicked;
            ViewModel.PromptOverflowHandler += PromptOverflowUserAsync;
            ViewModel.PromptUnderflowHandler += PromptUnderflowUserAsync;
            ViewModel.PromptMissingValue += PromptMissingValueAsync;

            // Set before InitializeComponent, so bindings declared in the XAML resolve against the
            // view model.
            BindingContext = ViewModel;

            InitializeComponent();
            this.isModal = isModal;

            SetupUI();
        }

        private void SetupUI()
        {
            EditView.Items = GetEditItems();

            // Only on iOS does the send button lose its icon and the page get a left-side Cancel
            // item that closes it; other platforms get no cancel item here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                SendButton.Icon = null;
                var cancelButton = new ToolbarItem
                {
                    Text = L.T("Cancel"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(x => Close())
                };
                cancelButton.SetIsLeftBarButton(true);

                ToolbarItems.Add(cancelButton);
            }
        }

        private void Close()
        {
            // The pop calls are not awaited, so callers continue while navigation is still
            // running.
            if (isModal)
            {
                Navigation.PopModalAsyncFixed();
            }
            else
            {
                Navigation.PopAsyncFixed();
            }
        }

        private List<FormSection> GetEditItems()
        {
            // Bound to MeterValue and focused when the form is created.
            readingEntry = new FloatFormEntry(ViewModel, nameof(ViewModel.MeterValue))
            {
                Label = L.T("Reading value"),
                FocusOnCreate = true,
                MaxValue = ViewModel.meterMobile.OverflowValue
            };

            return new List<FormSection>
            {
                new FormSection
                {
                    Title = L.T("Meter"),
                    Children = new List<FormEntry>
                    {
                        new LabelFormEntry(ViewModel, nameof(ViewModel.MeterNumber))
                        {
                            Label = L.T("Meter number")
                        },
                        new LabelFormEntry(ViewModel, nameof(ViewModel.MeterType))
                        {
                            Label = L.T("Meter type")
                        },
                        new LabelFormEntry(ViewModel, nameof(ViewModel.LatestMeasurement))
                        {
                            Label = L.T("Latest reading")
                        }
                    }
                },
                new FormSection
                {
                    Title = L.T("Reading"),
                    Children = new List<FormEntry>
                    {
                        readingEntry,
                        new DateFormEntry(ViewModel, nameof(ViewModel.MeasurementDate))
                        {
                            Label = L.T("Date")
                        },
                        new TimeFormEntry(ViewModel, nameof(ViewModel.MeasurementTime))
                        {
                            Label = L.T("Time")
                        }
                    }
                }
            };


        }

        private async void PromptOverflowUserAsync(object sender, EventArgs e)
        {
            // On Yes, the value is sent again through the view model; on No, the entered value
            // stays for editing.
            bool answer = await DisplayAlert(L.T("Value is high"), L.T("Are you sure you want to save this value?"), L.T("Yes"), L.T("No"));
            if (answer)
            {
                ViewModel.Send();
            }
        }

        private async void PromptUnderflowUserAsync(object sender, EventArgs e)
        {
            await DisplayAlert(L.T("Value is negative"), L.T("A negative value is not allowed."), L.T("OK"));
            // Clearing MeterValue empties the bound reading entry so the user must type a new
            // value.
            this.ViewModel.MeterValue = null;
        }

        private async void PromptMissingValueAsync(object sender, EventArgs e)
        {
            await DisplayAlert(L.T("Value is not set"), L.T("You must supply a value for a measurement."), L.T("OK"));
            this.ViewModel.MeterValue = null;
        }




        /// <summary>
        /// Runs when the view model raises SendHandler after a successful send.
        /// </summary>
        private void Send_Clicked(object sender, EventArgs e)
        {
            Close();
            AddMeasurementSent?.Invoke(this, null);
        }
    }
}
