/*
 * Shows work order folders as sections of navigation entries, with a final Outbox entry, and opens
 * list, outbox and new work order pages from them. The constructor wires view model and outbox
 * events before calling Initialize, and adjusts the add button and QR toolbar item from user
 * settings. Each ListReady rebuilds the whole section list on the main thread. Later appearances
 * of the page, but not the first, ask the view model to update.
 */
using System;
using System.Collections.Generic;
using FMApp.PreventiveMaintenance.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Controls.Form;
using FM.PreventiveMaintenance.Caching;
using Common.Utilities;
using FM.Service;
using FM.Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using FM;
using Common.Extensions;
using Common.Converters;
using FM.Common.Controls;

namespace FMApp.PreventiveMaintenance.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PMMainPage : ContentPage
    {
        PMMainViewModel ViewModel;
        /// <summary>
        /// Set false on the first OnAppearing, so the constructor's Initialize is not followed at
        /// once by a second update.
        /// </summary>
        bool justCreated = true;
		
        public PMMainPage()
		{
            InitializeComponent();

            ViewModel = new PMMainViewModel();
            this.SetViewModel(ViewModel);
            BindingContext = ViewModel;

            // Handlers are attached before Initialize so that a ListReady raised during it is
            // still handled.
            ViewModel.ListReady += ViewModel_ListReady;
            ViewModel.AddWorkOrderClicked += ViewModel_AddWorkOrderClicked;

            // Refreshing when an outbox action is sent keeps folder and outbox counts current.
            Outbox<WorkOrderAction>.Instance.Sent += Outbox_Changed;

            ViewModel.Initialize();

            // External users get neither the folder view's FAB nor the add button.
            FolderView.HasFab = !UserCache.Instance.Settings.IsExternal;

            if (UserCache.Instance.Settings.IsExternal)
            {
                AddFAB.IsVisible = false;
            }

            if (!UserCache.Instance.Settings.ShowQrButton)
            {
                ToolbarItems.Remove(QrButton);
            }

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private async void ViewModel_AddWorkOrderClicked(object sender, EventArgs e)
        {
            AddWorkOrderClicked();
        }

        private void AddWorkOrderClicked()
        {
            // Opens the editor modally on an empty work order with the Upsert action.
            Navigation.PushModalAsync(new ExtendedNavigationPage(new EditWorkOrderPage(RpcUtilities.GetEmptyWorkOrder(), 
                FM.PreventiveMaintenance.Caching.WorkOrderMobileAction.Upsert)));
        }

        private void Outbox_Changed(object sender, WorkOrderAction e)
        {
            ViewModel.PullToRefresh();
        }

        private void ViewModel_ListReady(object sender, List<WorkOrderFolder> folders)
        {
            // The handler may be called off the UI thread, so the list is rebuilt on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                List<FormSection> sections = new List<FormSection>();

                FormSection section = null;

                foreach (WorkOrderFolder folder in folders)
                {
                    // A header folder starts a new section, and the entries that follow go into
                    // it, so the list must start with a header.
                    if (folder.IsHeader)
                    {
                        section = new FormSection { UID = $"Header_{folder.Name}", Title = folder.Name };
                        sections.Add(section);
                        continue;
                    }

                    NavigateFormEntry navigateEntry = new NavigateFormEntry(folder.Name, folder.Count);
                    navigateEntry.UID = folder.FolderID.ToString();
                    navigateEntry.Image = folder.Icon;
                    // An IconColor of 0 gives a transparent tint; any positive value is converted
                    // to a color.
                    navigateEntry.ImageTintColor = folder.IconColor > 0 ?
                        ColorConverter.UIntToColor(folder.IconColor) : Color.Transparent;
                    navigateEntry.Clicked = () =>
                    {
                        // Each entry captures its own folder, so clicking it opens that folder's
                        // list.
                        Navigation.PushAsyncFixed(new WorkOrderListPage(folder), true);
                    };

                    section.Children.Add(navigateEntry);
                }

                sections.Add(new FormSection
                {
                    Title = "",
                    Children = new List<FormEntry>
                    {
                        new NavigateFormEntry(ViewModel, "OutboxNumber", "ShowOutbox", null)
                        {
                            Label = Language.Translate("Outbox"),
                            Clicked = () => {
                                Navigation.PushAsyncFixed(new PMOutboxPage(), true);
                            },

                        }
                    }
                });

                // The whole list is replaced, not merged with the items already shown.
                FolderView.UpdateItems(sections);
            });
        }

        private string GetFolderIdentifier(WorkOrderFolder folder)
        {
            return $"{folder.Name}{folder.ObjectType}{folder.FolderID}";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!justCreated)
            {
                // Not called on the first appearance, which follows Initialize in the constructor.
                ViewModel.Update(false, true);
            }

            justCreated = false;
        }
    }
}
