/*
 * Shows a weekday picker whose days are numbered 1 for Monday through 7 for Sunday. The
 * constructor builds the view model from the incoming list and binds it, then SetupUI adds one
 * toggle per day on the main thread. Each toggle passes its day number to the view model's
 * UpdateSelection. When the view model raises SaveClicked, the page raises ItemsSelected with the
 * view model's SelectedDays. On iOS a left Cancel button calls PopModalAsyncFixed.
 */
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FMApp.Common.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FMApp.Common.Views
{
    public partial class SelectRepetitionDaysPage : ContentPage
    {
        SelectRepetitionDaysViewModel ViewModel;
        /// <summary>
        /// Read only in SetupUI to set each toggle's starting value; later changes go through the
        /// view model.
        /// </summary>
        List<int> SelectedDays;
        public event EventHandler<List<int>> ItemsSelected;
        public SelectRepetitionDaysPage(List<int> SelectedDays)
        {
            this.SelectedDays = SelectedDays;
            ViewModel = new SelectRepetitionDaysViewModel(SelectedDays);
            ViewModel.SaveClicked += ViewModel_SaveClicked;
            BindingContext = ViewModel;
            InitializeComponent();
            // Runs after InitializeComponent because SetupUI assigns EditView.Items.
            this.SetupUI();

            if (Device.OS == TargetPlatform.iOS)
            {
                // remove save image-icon
                SendButton.Icon = null;

                // cancel button
                var CancelButton = new ToolbarItem() { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary };
                CancelButton.SetIsLeftBarButton();
                CancelButton.Command = new Command(() => { Navigation.PopModalAsyncFixed(); } );
                this.ToolbarItems.Add(CancelButton);
            }

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private void ViewModel_SaveClicked(object sender, EventArgs e)
        {
            // Sends the view model's current selection, not the list the page was built with.
            ItemsSelected?.Invoke(this, this.ViewModel.SelectedDays);
        }

        private void SetupUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                FormSection section = new FormSection()
                {
                    Title = L.T("Days"),
                };
                List<string> DayList = new List<string> { L.T("Monday"), L.T("Tuesday"), L.T("Wednesday"), L.T("Thursday"), L.T("Friday"), L.T("Saturday"), L.T("Sunday") };
                // Starts at 1 so Monday maps to 1 and Sunday to 7; for example, a SelectedDays of
                // {1, 5} checks Monday and Friday.
                int Counter = 1;
                foreach (string Day in DayList)
                {
                    BoolFormEntry boolEntry = new BoolFormEntry
                    {
                        Label = Day,
                        Value = this.SelectedDays.Contains(Counter),
                        DataObject = Counter
                    };
                    // All seven toggles share one handler, which tells them apart by the day
                    // number stored in DataObject.
                    boolEntry.ValueChanged += this.BoolFormEntry_ValueChanged;

                    section.Children.Add(boolEntry);
                    Counter++;
                };

                this.EditView.Items = new List<FormSection> { section };
            });
        }

        private void BoolFormEntry_ValueChanged(object sender, bool selected)
        {
            var entry = sender as BoolFormEntry;
            int day = (int)entry.DataObject;
            this.Selection_Changed(entry, selected, day);
        }

        private void Selection_Changed(BoolFormEntry entry, bool selected, int day)
        {
            this.ViewModel.UpdateSelection(day, selected);
        }
    }
}
