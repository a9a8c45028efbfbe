/*
 * Lets the user pick a contact person from one of several lists, or enter a custom contact, and
 * reports the choice to whoever listens on ItemSelected. The segmented control picks the active
 * type. Its handler pushes that type into the view model, clears every search, and shows the Save
 * toolbar item only for the custom type. Search text goes to the view model's PerformSearch. A row
 * selection raises ItemSelected directly. Save first runs ValidateForm and then raises the same
 * event with a new person built from the custom fields.
 */
using System;
using System.Collections.Generic;

using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FM.Common.Caching;
using FM.Service;

using FMApp.PreventiveMaintenance.ViewModels;

using Common.Views;
using Common.Converters;
using Common.Controls;
using System.ComponentModel;
using FM.Common.Helpers;
using Common.Controls.Form;
using Common.Extensions;

namespace FMApp.PreventiveMaintenance.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SelectContactPage : ContentPage
	{



		private SelectContactViewModel ViewModel;

		private ToolbarItem sendButton;



		public SelectContactPage (List<ExtendedMobileContactPerson> teamMembers, List<ExtendedMobileContactPerson> contactPersons, List<ExtendedMobileContactPerson> reporters)
		{
			// The view model holds the three lists plus the custom fields, and the bindings and
			// search read from it.
			ViewModel = new SelectContactViewModel(teamMembers, contactPersons, reporters);

			// This is set before InitializeComponent, so the XAML bindings already resolve against
			// the view model when they are created.
			BindingContext = ViewModel;

			InitializeComponent ();

			ContactPersonSegmentedControl.Children = new List<SegmentedControlOption> {
				new SegmentedControlOption(ContactTypeEnum.Team.ToString()) { Text = ContactPersonTypeToString(ContactTypeEnum.Team) },
				new SegmentedControlOption(ContactTypeEnum.Custom.ToString()) { Text = ContactPersonTypeToString(ContactTypeEnum.Custom) },
			};

			// Contact and Reporter tabs appear only for non-empty lists. With both lists non-empty
			// the order becomes Team, Contact, Reporter, Custom.
			if (contactPersons.Count > 0)
			{
				ContactPersonSegmentedControl.Children.Insert(1,
					new SegmentedControlOption(ContactTypeEnum.Contact.ToString()) { Text = ContactPersonTypeToString(ContactTypeEnum.Contact) }
				);
			}

			if (reporters.Count > 0)
			{
				ContactPersonSegmentedControl.Children.Insert(2,
					new SegmentedControlOption(ContactTypeEnum.Reporter.ToString()) { Text = ContactPersonTypeToString(ContactTypeEnum.Reporter) }
				);
			}

			ContactPersonSegmentedControl.SelectedOptionID = ViewModel.SelectedType.ToString();

			ContactPersonSegmentedControl.ValueChanged += ContactPersonSegmentedControl_ValueChanged;

			SetupUI();

			// This toolbar item is created here but not shown. The value-changed handler adds it
			// for the Custom tab and clears toolbar items for every other tab.
			sendButton = new ToolbarItem
			{
				Text = L.T("Save"),
				Icon = "Save.png",
				Order = ToolbarItemOrder.Primary,
				Command = new Command(Send)
			};

			NavigationPage.SetBackButtonTitle(this, global::Common.Utilities.Language.Translate("Back"));
		}

		private void SetupUI()
		{
			CustomView.Items = GetEditItems();
		}

		/// <summary>
		/// Builds the single custom-contact form. Each entry binds to a view model property named
		/// by string, so renaming one of those properties needs the string changed too.
		/// </summary>
		List<global::Common.Controls.Form.FormSection> GetEditItems()
		{
			var tableSections = new List<FormSection>();

			//******************************************************************
			// Detail
			//******************************************************************
			var descriptionSection = new FormSection() { Title = L.T("Custom") };
			descriptionSection.Children = new List<FormEntry>
			{
				new TextFormEntry(ViewModel, "CustomName") { Label = Language.Translate("Name"), IsRequired = true },
				new TextFormEntry(ViewModel, "CustomEmail") { Label = Language.Translate("Email"), IsRequired = true },
				new TextFormEntry(ViewModel, "CustomPhoneNumber"){ Label = Language.Translate("Phone number")},
				new TextFormEntry(ViewModel, "CustomDescription"){ Label = Language.Translate("Description")}

			};

			tableSections.Add(descriptionSection);

			return tableSections;
		}

		/// <summary>
		/// Each branch compares the selected option ID with an enum name, matching the IDs built in
		/// the constructor.
		/// </summary>
		void ContactPersonSegmentedControl_ValueChanged(object sender, System.EventArgs e)
		{
			if (ContactPersonSegmentedControl.SelectedOptionID == ContactTypeEnum.Team.ToString())
			{
				ViewModel.SelectedType = ContactTypeEnum.Team;
				ToolbarItems.Clear();
			}

			if (ContactPersonSegmentedControl.SelectedOptionID == ContactTypeEnum.Contact.ToString())
			{
				ViewModel.SelectedType = ContactTypeEnum.Contact;
				ToolbarItems.Clear();
			}

			if (ContactPersonSegmentedControl.SelectedOptionID == ContactTypeEnum.Reporter.ToString())
			{
				ViewModel.SelectedType = ContactTypeEnum.Reporter;
				ToolbarItems.Clear();
			}

			if (ContactPersonSegmentedControl.SelectedOptionID == ContactTypeEnum.Custom.ToString())
			{
				ViewModel.SelectedType = ContactTypeEnum.Custom;
				ToolbarItems.Add(sendButton);
			}

			// The search is reset to empty and all three search bars are cleared, so switching
			// tabs never keeps a filter from another list.
			ViewModel.PerformSearch("");
			TeamMembersSearchBar.Text = "";
			ContactPersonSearchBar.Text = "";
			ReporterSearchBar.Text = "";
		}

		string ContactPersonTypeToString(ContactTypeEnum type)
		{
			switch (type)
			{
				case ContactTypeEnum.Contact:
					return L.T("Contact persons");
				case ContactTypeEnum.Reporter:
					return L.T("Reporter");
				case ContactTypeEnum.Team:
					return L.T("Team");
				case ContactTypeEnum.Custom:
					return L.T("Custom");
			}

			// Any enum value without a case gets an empty label.
			return "";
		}

		void Send()
		{
			// Validate Form
			if (!ValidateForm())
				return;

			// The listener receives a new ExtendedMobileContactPerson built from the view model's
			// custom person, the same event that list selection raises.
			ItemSelected?.Invoke(this, new ExtendedMobileContactPerson(ViewModel.CustomMobileContactPerson));
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, which shows an alert without awaiting
		/// it. An empty name therefore hides any email problem.
		/// </summary>
		bool ValidateForm(bool dispatchEvent = true)
		{
			if (string.IsNullOrEmpty(ViewModel.CustomName))
			{
				DisplayAlert(L.T("Name required"), L.T("Name is required for contact person."), L.T("OK"));
				return false;
			}

			if (!FMUtilities.IsValidEmailAddress(ViewModel.CustomEmail))
			{
				DisplayAlert(L.T("Invalid e-mail"), L.T("The entered email is not valid."), L.T("OK"));
				return false;
			}

			return true;
		}

		void SearchButtonPressed(object sender, EventArgs e)
		{
			(sender as SearchBar)?.Unfocus();
		}

		void SearchTextChanged(object sender, TextChangedEventArgs e)
		{
			ViewModel.PerformSearch(e.NewTextValue);
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// If the selected item is not an ExtendedMobileContactPerson, the cast yields null and
			// listeners receive null.
			ItemSelected?.Invoke(this, e.SelectedItem as ExtendedMobileContactPerson);
		}

		public event EventHandler<ExtendedMobileContactPerson> ItemSelected;
	}
}
