/*
 * Shows the organisation's cached work order priorities as a checklist, pre-ticked from the list
 * passed in, and reports the user's choice back to the caller. Each toggle is forwarded to the
 * view model, which holds the working selection. When the view model raises its save event, the
 * page re-raises it as ItemsSelected, carrying the view model's selected list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Utilities;
using FMApp.Assets.ViewModels;
using FM.Service;
using Common.Controls.Form;
using FM.Common.Caching;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectWorkOrderPriorityPage : ContentPage
    {
        SelectWorkOrderPriorityViewModel ViewModel;
        public event EventHandler<List<WorkOrderPriority>> ItemsSelected;

        List<WorkOrderPriority> SelectedPriorities;

        /// <summary>
        /// Constructs the SelectWorkOrderPriorityPage object
        /// </summary>
        public SelectWorkOrderPriorityPage(List<WorkOrderPriority> selectedWorkOrderPriorityPriorityes)
        {
            // The caller's list is kept here so SetupUI can decide which rows start ticked.
            SelectedPriorities = selectedWorkOrderPriorityPriorityes;

            ViewModel = new SelectWorkOrderPriorityViewModel(selectedWorkOrderPriorityPriorityes);
            ViewModel.SaveClicked += ViewModel_SaveClicked;

            // Set before InitializeComponent so the XAML bindings find the view model as soon as
            // they are created.
            BindingContext = ViewModel;

            InitializeComponent();
            SetupUI();
            NavigationPage.SetBackButtonTitle(this, "Back".Translate());
        }

        private void ViewModel_SaveClicked(object sender, EventArgs e)
        {
            ItemsSelected?.Invoke(this, ViewModel.SelectedPriorities);
        }

        void SetupUI()
        {
            // The rows are built in a main-thread callback, so the iOS icon change below may run
            // before EditView is filled.
            Device.BeginInvokeOnMainThread(() =>
            {
                var section = new FormSection();
                foreach (var Priority in UserCache.Instance.OrganisationCache.WorkOrderPriorities)
                {
                    var entry = new BoolFormEntry
                    {
                        Label = Priority.Name,
                        Value = SelectedPriorities.Contains(Priority),
                        DataObject = Priority,
                    };
                    entry.ValueChanged += WorkOrderPriorityEntry_ValueChanged;
                    section.Children.Add(entry);
                }
                EditView.Items = new List<FormSection>() { section };
            });

            if (Device.RuntimePlatform == Device.iOS)
                SaveButton.Icon = null;
        }

        void WorkOrderPriorityEntry_ValueChanged(object sender, bool selected)
        {
            BoolFormEntry entry = (BoolFormEntry) sender;
            // DataObject was set to this row's priority in SetupUI, so the cast recovers the
            // toggled priority.
            WorkOrderPriority Priority = (WorkOrderPriority) entry.DataObject;

            Selection_Changed(entry, selected, Priority);
        }

        void Selection_Changed(BoolFormEntry entry, bool selected, WorkOrderPriority Priority)
        {
            ViewModel.UpdateSelection(Priority, selected);
        }
    }
}
