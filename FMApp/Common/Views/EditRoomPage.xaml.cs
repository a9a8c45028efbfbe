/*
 * Shows an editable form for one room, bound to an EditRoomViewModel whose send and missing-field
 * events the constructor wires up. When a connection exists, the constructor asks the web service
 * for the room, and the reply arrives in Callback. Callback stores the room and its layer field
 * IDs on the view model, builds the form helper and then fills the form view. Sending raises
 * EditRoomSent and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Controls;
using FM.Common.Helpers;
using FM.Service;
using FMApp.Common.ViewModels;
using L = Common.Utilities.L;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Common.Views
{
	public partial class EditRoomPage : ContentPage
	{
		EditRoomViewModel ViewModel;
		public event EventHandler EditRoomSent;

		LayerFieldFormViewHelper FormViewHelper;

		public EditRoomPage(int objectMasterID)
		{
			ViewModel = new EditRoomViewModel(objectMasterID);
			this.BindingContext = ViewModel;
			ViewModel.SendHandler += Send_Clicked;
			ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;

			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));
			UpdateToolbarButtons();

			// Without a connection no request starts, and the busy flag is cleared at once through
			// ErrorHandler.
			if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
			{
				try
				{
					WS.S.BeginGetRoomMobile(objectMasterID, null, Callback);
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

		void UpdateToolbarButtons()
		{
			NavigationPage.SetBackButtonTitle(this, L.T("Back"));
			// On iOS the send button's icon is cleared.
			if (Device.RuntimePlatform == Device.iOS)
				SendButton.Icon = null;
		}

		void Callback(RoomMobile result)
		{
			ViewModel.Room = result;
			ViewModel.LayerfieldMasterIds = result.LayerData.Select(l => l.LayerFieldMasterID).ToList();
			// The helper exists only once this reply has arrived, and GetEditItems relies on it,
			// so the form can only be built from here.
			FormViewHelper = new LayerFieldFormViewHelper(result.LayerData, Navigation);
			SetupUI();
			UpdateToolbarButtons();
		}

		void SetupUI()
		{
			GetEditItems();
		}

		void GetEditItems()
		{
			var existingSections = new List<FormSection>(EditView.Items);

			var formSections = FormViewHelper.GetFormSections(ViewModel.LayerFields);
			var newSectionUIDs = formSections.Select(p => p.UID);
			// Shown sections whose UID matches a new section are dropped and all new sections are
			// appended, so matching sections are replaced and the others keep their place: shown
			// A, B plus new B, C gives A, B, C, with the new B moved to the end.
			var toBeRemoved = existingSections.Where(x => newSectionUIDs.Contains(x.UID)).ToList();

			if (toBeRemoved != null)
				foreach (var removed in toBeRemoved)
					existingSections.Remove(removed);

			existingSections.AddRange(formSections);
			EditView.UpdateItems(existingSections);
		}

		void ErrorHandler(Exception e, XElement xml)
        {
            IsBusy = false;
        }

		void Send_Clicked(object sender, EventArgs e)
		{
			// Listeners are told before the page is popped, and the event carries null arguments.
			EditRoomSent?.Invoke(this, null);
			Navigation.PopAsyncFixed();
		}

		private void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
		{
			// The missing field names are joined with commas below a translated heading.
			var fieldsString = Language.Translate("The following fields are required") + ":" +
											   "\n\n" + String.Join(", ", missingFields);
			DisplayAlert(Language.Translate("Missing fields"), fieldsString, Language.Translate("OK"));
		}
    }
}
