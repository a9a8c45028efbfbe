/*
 * Lets the user pick estates for offline room data and hands the chosen ids to whoever starts the
 * download. The view model delivers estates through EstatesReceived, and the page rebuilds its
 * form as one toggle entry per estate. Each toggle change goes back to the view model through
 * UpdateSelection. When the view model raises LoadClicked, the page raises StartDownload with the
 * view model's selected ids. Handlers are attached before Update is called, so a list raised
 * during Update is not missed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FMApp.Common.ViewModels;
using FM.Service;
using Common.Controls.Form;
using Common.Utilities;
using Common.Controls;
using Common.Extensions;

namespace FMApp.Common.Views
{
    public partial class RoomOfflinePage : ContentPage
    {
        public event EventHandler<List<int>> StartDownload;
        RoomOfflineViewModel ViewModel;

        public RoomOfflinePage()
        {
            ViewModel = new RoomOfflineViewModel();
            BindingContext = ViewModel;
            InitializeComponent();
            ViewModel.EstatesReceived += ViewModel_EstatesReceived;
            ViewModel.LoadClicked += ViewModel_LoadClicked;
            ViewModel.Update();

            // On iOS the send button loses its icon, and a left-side Cancel item closes the modal
            // page.
            if (Device.OS == TargetPlatform.iOS)
            {
                SendButton.Icon = null;
                ToolbarItem cancelButton = new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary };
                cancelButton.Command = new Command(x => Navigation.PopModalAsyncFixed());
                cancelButton.SetIsLeftBarButton();
                ToolbarItems.Add(cancelButton);
            }
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private void ViewModel_LoadClicked(object sender, System.EventArgs e)
        {
            // Passes the view model's current SelectedEstateIds; if nothing subscribes to
            // StartDownload, nothing happens.
            StartDownload?.Invoke(this, ViewModel.SelectedEstateIds);
        }

        void ViewModel_EstatesReceived(object x, List<MobileEstate> estates)
        {
            // The section is built on the main thread because it changes the visible form.
            Device.BeginInvokeOnMainThread(() => 
            {
                var estateSection = new FormSection() { Title = L.T("Estates") };

                // An empty list gets a single placeholder entry instead of toggles.
                if (estates.Count == 0)
                    estateSection.Children.Add(new NavigateFormEntry(L.T("<No estates>")));

                // Entries appear sorted by name, so estates named B and A are listed A then B.
                estates = estates.OrderBy(e => e.Name).ToList();

                foreach (var estate in estates)
                {
                    // The detail uses the "n0" format, so 1234 rooms shows as 1,234 in an en-US
                    // culture; the estate is kept in DataObject for the change handler.
                    var estateBoolFormEntry = new BoolFormEntry
                    {
                        Label = estate.Name,
                        Detail = L.T("Room count") + ": " + String.Format("{0:n0}", estate.RoomCount),
                        DataObject = estate
                    };
                    estateBoolFormEntry.ValueChanged += EstateBoolFormEntry_ValueChanged;
                    estateSection.Children.Add(estateBoolFormEntry);
                }

                // The new section replaces all earlier entries, so each received list redraws the
                // whole form.
                EditView.Items = new List<FormSection> { estateSection };
            });
        }

        private void EstateBoolFormEntry_ValueChanged(object sender, bool selected)
        {
            BoolFormEntry entry = (BoolFormEntry)sender;
            // This cast relies on DataObject having been set to a MobileEstate when the entry was
            // built.
            var estate = (MobileEstate)entry.DataObject;
            Selection_Changed(entry, selected, estate);
        }

        void Selection_Changed(BoolFormEntry entry, bool selected, MobileEstate estate)
        {
            ViewModel.UpdateSelection(estate, selected);
        }
    }
}
