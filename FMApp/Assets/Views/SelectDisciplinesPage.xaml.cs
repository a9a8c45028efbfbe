/*
 * Lets the user tick disciplines from the cached asset hierarchy and reports the chosen master
 * IDs. SetupUI builds one form section of checkboxes, sorted by name, on the main thread. Each
 * toggle goes through BoolFormEntry_ValueChanged to the view model's UpdateSelection. When the
 * view model raises SaveClicked, the page raises ItemsSelected with the view model's selection and
 * saves it in UserConfig as the last set disciplines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls.Form;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using FMApp.Assets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDisciplinesPage : ContentPage
    {
        /// <summary>
        /// Raised only on save, with the view model's list rather than the list passed in.
        /// </summary>
        public event EventHandler<List<int>> ItemsSelected;
        SelectDisciplinesViewModel ViewModel;
        /// <summary>
        /// Used only for the starting checkbox states; toggles do not update it.
        /// </summary>
        List<int> SelectedMasterIDs;

        public SelectDisciplinesPage(List<int> SelectedDisciplinesMasterIDs)
        {
            SelectedMasterIDs = SelectedDisciplinesMasterIDs;
            ViewModel = new SelectDisciplinesViewModel(SelectedDisciplinesMasterIDs);
            ViewModel.SaveClicked += ViewModel_SaveClicked;
            BindingContext = ViewModel;

            InitializeComponent();
            // SetupUI needs EditView and SaveButton, which InitializeComponent creates.
            SetupUI();
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        void ViewModel_SaveClicked(object sender, EventArgs e)
        {
            if (ItemsSelected != null)
                ItemsSelected(this, ViewModel.SelectedDisciplineMasterIDs);

            // Remember the last set disciplines
            if (UserConfig.Instance != null)
            {
                UserConfig.Instance.LastSetDisciplines = ViewModel.SelectedDisciplineMasterIDs;
                UserConfig.Instance.Save();
            }
        }

        private void SetupUI()
        {
            var disciplines = UserCache.Instance.AssetHierarchyCache.Disciplines;

            // With no cached disciplines the form stays empty, and the iOS save icon is not
            // cleared either.
            if (disciplines == null)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                FormSection formSection = new FormSection
                {
                    Title = L.T("Disciplines")
                };

                // An empty list gets a placeholder row; the loop below then adds nothing.
                if (disciplines.Count == 0)
                {
                    // No disciplines found
                    formSection.Children.Add(new NavigateFormEntry("<" + L.T("No disciplines") + ">", ""));
                }

                // ToList makes a new sorted list, so the cached list keeps its order; for example,
                // "Plumbing, Electrical" shows as "Electrical, Plumbing".
                disciplines = disciplines.OrderBy(e => e.Name).ToList();
                foreach (DisciplineMobile discipline in disciplines)
                {
                    // A discipline whose MasterID is 7 starts ticked when the passed-in IDs are
                    // [4, 7].
                    BoolFormEntry boolEntry = new BoolFormEntry
                    {
                        Label = discipline.Name,
                        Value = SelectedMasterIDs.Contains(discipline.MasterID),
                        DataObject = discipline
                    };
                    // Subscribed after Value is set, so the starting values never reach
                    // UpdateSelection.
                    boolEntry.ValueChanged += BoolFormEntry_ValueChanged;
                    formSection.Children.Add(boolEntry);
                }

                EditView.Items = new List<FormSection>() { formSection };
            });

            // Clear the save icon for iOS
            if (Device.RuntimePlatform == Device.iOS)
                SaveButton.Icon = null;
        }

        private void BoolFormEntry_ValueChanged(object sender, bool selected)
        {
            // Both casts rely on SetupUI having built every entry with its discipline as
            // DataObject.
            BoolFormEntry entry = (BoolFormEntry)sender;
            DisciplineMobile discipline = (DisciplineMobile)entry.DataObject;
            Selection_Changed(entry, selected, discipline);
        }

        private void Selection_Changed(BoolFormEntry entry, bool selected, DisciplineMobile discipline)
        {
            ViewModel.UpdateSelection(discipline, selected);
        }
    }
}
