/*
 * Modal page for editing a building: it fetches the building from the service, builds form
 * sections from its layer data, and on save raises EditBuildingSent and closes itself. The
 * constructor hooks the view model's send and missing-fields events, then starts an asynchronous
 * request. Callback stores the building and its layer field master IDs in the view model, creates
 * the form helper and fills the form. Toolbar buttons are built at construction and rebuilt after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FM.Service;
using FM.Common.Helpers;
using Common.Controls;
using Common.Controls.Form;
using Common.Utilities;
using Common.DependencyServices;
using System.Xml.Linq;
using Common.Extensions;
using FM.Common.Controls;
using FM.Common;
using FMApp.Common.ViewModels;

namespace FMApp.Common.Views
{
    public partial class EditBuildingPage : ExtendedContentPage
    {
        EditBuildingViewModel ViewModel;
        LayerFieldFormViewHelper FormViewHelper;

        public event EventHandler EditBuildingSent;

        public EditBuildingPage(int objectMasterID)
        {
            ViewModel = new EditBuildingViewModel(objectMasterID);
            BindingContext = ViewModel;

            ViewModel.SendHandler += (s,e) => Send_Clicked(s,e);
            ViewModel.MissingFieldsHandler += (s, e) => ViewModel_MissingFieldsHandler(s, e);

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));

            UpdateToolbarButtons();

            // With no connection no request is made and ErrorHandler only clears IsBusy, leaving
            // the form empty; an exception from starting the request is swallowed with the same
            // result.
            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                try
                {
                    ((MobileServiceClient)WS.S).BeginGetBuildingUnrestricted(objectMasterID, null, Callback);
                }
                catch
                {
                }
            }
            else
            {
                ErrorHandler(null, null);
            }
        }

        private void UpdateToolbarButtons()
        {
            // Toolbar items are created and set inside a main-thread dispatch, so this can also be
            // called from Callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                var ok = new ExtendedToolbarItem()
                {
					Text = L.T("Save"),
					Icon = Device.OS == TargetPlatform.iOS ?  "" : "Save.png",
					Order = ToolbarItemOrder.Primary,
					Command = ViewModel.SendCommand
                };

				// Only iOS gets a separate Cancel item, placed on the left, which closes the modal
				// page; other platforms get Save alone.
				if (Device.RuntimePlatform == Device.iOS)
				{
					var cancel = new ExtendedToolbarItem()
					{						
						Text = L.T("Cancel"),
						Order = ToolbarItemOrder.Primary,
						Command = new Command((x) => Navigation.PopModalAsyncFixed())
					};
                    cancel.SetIsLeftBarButton(true);

					SetToolbarItems(new List<ExtendedToolbarItem>() { ok, cancel });
				}
				else
				{
					SetToolbarItems(new List<ExtendedToolbarItem>() { ok });
				}
			});
        }

        private void Callback(BuildingReport result)
        {
            ViewModel.Building = new FM.Common.Caching.Building(result.Building);
            ViewModel.LayerfieldMasterIds = ViewModel.Building.LayerData.Select(l => l.LayerFieldMasterID).ToList();

            // FormViewHelper stays null until this point, so GetEditItems works only after
            // Callback has run.
            FormViewHelper = new LayerFieldFormViewHelper(ViewModel.Building.LayerData, this.Navigation);

            SetupUI();
            UpdateToolbarButtons();
        }

        void SetupUI()
        {
            GetEditItems();
        }

        void GetEditItems()
        {
            // Works on a copy of the current sections so the list can be edited and then passed to
            // UpdateItems in one call.
            var existingSections = new List<FormSection>(EditView.Items);

            var sections = FormViewHelper.GetFormSections(ViewModel.LayerFields);

            var hasEditableItems = false;
            // The form counts as editable if at least one section has a child; otherwise an alert
            // is shown and the page closes when it is dismissed.
            foreach (var section in sections)
            {
                if (section.Children.Any())
                {
                    hasEditableItems = true;
                    break;
                }
            }

            if (hasEditableItems)
            {
                var uids = sections.Select(p => p.UID);
                
                // Existing sections whose UID matches a new section are dropped, and the new ones
                // are appended, e.g. existing A,B with new B',C gives A,B',C.
                var secitonsToRemove = existingSections.Where(x => uids.Contains(x.UID)).ToList();

                if (secitonsToRemove != null)
                {
                    // removing sections with existing UIDs
                    foreach (var section in secitonsToRemove)
                    {
                        existingSections.Remove(section);
                    }
                }

                // to replace them with new ones
                existingSections.AddRange(sections);
                EditView.UpdateItems(existingSections);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    AppUtils.DisplayAlert(L.T("Layerfields have no editable items!"), string.Empty, () => Navigation.PopModalAsyncFixed());
                });
            }
        }

        void ErrorHandler(Exception e, System.Xml.Linq.XElement xml)
        {
            this.IsBusy = false;
        }

        void Send_Clicked(object sender, EventArgs e)
        {
            // Subscribers are notified with null event arguments before the modal page is popped.
            EditBuildingSent?.Invoke(this, null);
            Navigation.PopModalAsyncFixed();
        }

        void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
        {
            // E.g. missing "Name" and "Floor" gives the translated heading, a colon, a blank line,
            // then "Name, Floor".
            string message = Language.Translate("The following fields are required") + ":\n\n";

            message += string.Join(", ", missingFields);

            DisplayAlert(Language.Translate("Missing fields"), message, Language.Translate("OK"));
        }
    }
}
