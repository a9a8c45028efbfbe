/*
 * A page that lets the user tick work order statuses and hands back the chosen list on save. The
 * constructor takes the starting selection and a function giving the statuses to offer, then
 * builds one boolean entry per offered status. Each toggle goes to the view model's
 * UpdateSelection. When the view model raises SaveClicked, the page raises ItemsSelected with the
 * view model's SelectedStatuses.
 */
using System;
using System.Collections.Generic;
using Common.Controls.Form;
using Common.Utilities;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.Assets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectWorkOrderStatusPage : ContentPage
    {
        SelectWorkOrderStatusViewModel ViewModel;
        public event EventHandler<List<WorkOrderStatusEnum>> ItemsSelected;
        /// <summary>
        /// Only read while building the entries, to set each one's starting value; toggles update
        /// the view model, not this list.
        /// </summary>
        List<WorkOrderStatusEnum> SelectedStatuses;
        private readonly Func<IEnumerable<WorkOrderStatusEnum>> GetValidStatuses;

        public SelectWorkOrderStatusPage(List<WorkOrderStatusEnum> selectedWorkOrderStatusStatuses, Func<IEnumerable<WorkOrderStatusEnum>> getValidStatuses)
        {
            GetValidStatuses = getValidStatuses;
            SelectedStatuses = selectedWorkOrderStatusStatuses;
            ViewModel = new SelectWorkOrderStatusViewModel(selectedWorkOrderStatusStatuses);
            ViewModel.SaveClicked += ViewModel_SaveClicked;
            BindingContext = ViewModel;
            // SetupUI uses EditView and SaveButton, the named elements that InitializeComponent
            // creates, so it must run after it.
            InitializeComponent();
            SetupUI();
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        void ViewModel_SaveClicked(object sender, EventArgs e)
        {
            // Does nothing if no handler is attached, so the selection is simply dropped.
            ItemsSelected?.Invoke(this, ViewModel.SelectedStatuses);
        }

        void SetupUI()
        {
            // Called once, on the calling thread; the sequence it returns is enumerated later,
            // inside the main-thread callback.
            var WorkOrderStatus = GetValidStatuses();
            Device.BeginInvokeOnMainThread(() =>
                                          {
                                              var section = new FormSection();
                                              foreach (var workOrderStatus in WorkOrderStatus)
                                              {
                                                  // DataObject stores the status so the change handler
                                                  // can recover it from the sender without a lookup.
                                                  var entry = new BoolFormEntry
                                                  {
                                                      Label = WorkOrderUtilities.StatusToString(workOrderStatus),
                                                      Value = SelectedStatuses.Contains(workOrderStatus),
                                                      DataObject = workOrderStatus
                                                  };
                                                  entry.ValueChanged += WorkOrderStatusEntry_ValueChanged;
                                                  section.Children.Add(entry);
                                              }

                                              // Replaces any existing items with this single
                                              // section.
                                              EditView.Items = new List<FormSection> { section };
                                          });

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the save button is shown without an icon.
                SaveButton.Icon = null;
            }
        }

        void WorkOrderStatusEntry_ValueChanged(object sender, bool selected)
        {
            var entry = (BoolFormEntry)sender;
            var workOrderStatus = (WorkOrderStatusEnum)entry.DataObject;
            Selection_Changed(entry, selected, workOrderStatus);
        }

        void Selection_Changed(BoolFormEntry entry, bool selected, WorkOrderStatusEnum status)
        {
            ViewModel.UpdateSelection(status, selected);
        }
    }
}
