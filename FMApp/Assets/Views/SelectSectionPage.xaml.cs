/*
 * Lets the user pick organisation sections from the user cache and hands the chosen list to
 * whoever subscribes to ItemsSelected. The constructor passes the preselected sections to
 * SelectSectionViewModel. Each toggle in the form forwards its change to the view model's
 * UpdateSelection. When the view model raises SaveClicked, the page raises ItemsSelected with the
 * view model's SelectedSections.
 */
using FMApp.Assets.ViewModels;
using FMApp.Common.ViewModels;
using Common.Controls.Form;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Service;
using Common.Utilities;
using FM.Common.Caching;

namespace FMApp.Assets.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSectionPage : ContentPage
    {
		/// <summary>
		/// Raised each time the view model's SaveClicked fires; if nothing is subscribed, it does
		/// nothing.
		/// </summary>
		public event EventHandler<List<FM.Service.Section>> ItemsSelected;

        SelectSectionViewModel ViewModel;

		public SelectSectionPage (List<FM.Service.Section> selectedSections)
		{
            ViewModel = new SelectSectionViewModel(selectedSections);
            ViewModel.SaveClicked += ViewModel_SaveClicked;

			this.BindingContext = ViewModel;

			InitializeComponent ();
            // Must follow InitializeComponent, because it uses EditView and SaveButton, which are
            // assigned there.
            SetupUI();
            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
        }

        private void ViewModel_SaveClicked(object sender, EventArgs e)
        {
            ItemsSelected?.Invoke(this, ViewModel.SelectedSections);
        }

        void SetupUI()
        {
            List<Section> sections = UserCache.Instance.OrganisationCache.Sections;
            Device.BeginInvokeOnMainThread(() =>
            {
                FormSection section = new FormSection();
                foreach (Section item in sections)
                {
                    BoolFormEntry entry = new BoolFormEntry()
                    {
                        Label = item.Name,
                        Value = ViewModel.SelectedSections.Contains(item),
                        DataObject = item
                    };

                    entry.ValueChanged += SectionEntry_ValueChanged;

                    section.Children.Add(entry);
                }

                EditView.Items = new List<FormSection>() { section };
            });

            if (Device.RuntimePlatform == Device.iOS)
            {
                SaveButton.Icon = null;
            }
        }

        private void SectionEntry_ValueChanged(object sender, bool selected)
        {
            // These casts rely on the sender being a BoolFormEntry whose DataObject holds a
            // Section, as set up in SetupUI.
            BoolFormEntry entry = (BoolFormEntry)sender;
            Section section = (Section)entry.DataObject;
            Selection_Changed(entry, selected, section);
        }

        private void Selection_Changed(BoolFormEntry entry, bool selected, Section section)
        {
            ViewModel.UpdateSelection(section, selected);
        }
    }

}
