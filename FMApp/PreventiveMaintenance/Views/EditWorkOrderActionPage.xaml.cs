/*
 * Shows a form for carrying out one action on a work order or help-desk ticket. The constructor
 * works on serialized copies of the inputs, builds an action-specific view model and wires its
 * events to this page's navigation and alerts. It then either shows the form or, for some actions,
 * sends at once. The reporting path runs from AddReportingClicked through an optional selection
 * page to RegisterHelpDeskForObject, which opens a modal ticket editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Models;
using Common.Utilities;
using System.Threading.Tasks;
using Common.Views;
using Common.Extensions;
using Common.Controls;
using FMApp.PreventiveMaintenance.ViewModels;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Common.Views;

namespace FMApp.PreventiveMaintenance.Views
{
	public partial class EditWorkOrderActionPage : ContentPage
	{
		/// <summary>
		/// Set once in the constructor. Every event handler below reads it.
		/// </summary>
		private PMActionViewModel ViewModel;
		/// <summary>
		/// Starts true. It is cleared only when CheckIfShouldSendImmediately sends the action
		/// without showing the form.
		/// </summary>
		public bool PushToNavigation = true;

		public EditWorkOrderActionPage(WorkOrderMobileAction action, WorkOrderMobile workOrder, TicketMobile helpDesk = null)
		{
			RalsaRo.Xml.Serializer xSer = new RalsaRo.Xml.Serializer();
			if (workOrder != null)
			{
				// Serializing and deserializing makes a new object, so the change to
				// MinutesRegistered below affects only this page's copy.
				workOrder = xSer.Deserialize<WorkOrderMobile>(xSer.Serialize(workOrder));

				switch (action)
				{
					case WorkOrderMobileAction.ExternalCompleted:
					case WorkOrderMobileAction.AddTimeConsumption:
						break;

					default:
						// Every action except ExternalCompleted and AddTimeConsumption gets -1
						// here, on the copy.
						workOrder.MinutesRegistered = -1;
						break;
				}
			}

			if (helpDesk != null)
			{
				// Copied the same way as the work order, so the view model never holds the
				// caller's ticket instance.
				helpDesk = xSer.Deserialize<TicketMobile>(xSer.Serialize(helpDesk));
			}

			//set up viewmodel and send appropriate commands from view model to this view page
			//e.g. when sending an action, this page should close
			this.ViewModel = this.GetViewModel(action, workOrder, helpDesk);
			// The view model constructors do not take the action, so it is assigned afterwards.
			ViewModel.Action = action;

			this.BindingContext = ViewModel;
			// These subscriptions must exist before CheckIfShouldSendImmediately runs, because
			// that method calls Send and relies on the other handlers.
			this.ViewModel.SendHandler += Send_Clicked;
			this.ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;
			this.ViewModel.DisplayErrorHandler += DisplayError;
			this.ViewModel.NavigateToPageHandler += NavigateToPage;
			this.ViewModel.PopPageHandler += PopPage;
			this.ViewModel.AddReportingClicked += AddReportingClicked;
			// True when at least one help-desk object exists.
			this.ViewModel.HasAvailableTopics = this.ViewModel.HelpDeskObjects.Count > 0;

			// Must run before MyFormView and SendButton are used below.
			this.InitializeComponent();
			this.CheckIfShouldSendImmediately(action);

			// The cleanup runs in the background and is not awaited, so the page does not wait for
			// it.
			Task.Factory.StartNew(() =>
			{
				DocumentFileUtilities.CleanUpDocumentFileTempDirectory();
			});

			// The page passes itself so that the view model can build form items tied to it.
			this.MyFormView.Items = ViewModel.GetFormItems(this);
			NavigationPage.SetBackButtonTitle(this, L.T("Back"));

			//add cancel button
			if (Device.OS == TargetPlatform.iOS)
			{
				//replace icons with text incase of ios and change placementorder
				this.SendButton.Icon = null;

				ToolbarItem cancel = new ToolbarItem();
				cancel.Text = L.T("Cancel");
				cancel.Order = ToolbarItemOrder.Primary;
				// Closes the modal without sending.
				cancel.Command = new Command((x) =>
				{
					this.Navigation.PopModalAsyncFixed();
				});
				cancel.SetIsLeftBarButton();
				this.ToolbarItems.Add(cancel);
			}
		}

		private void CheckIfShouldSendImmediately(WorkOrderMobileAction action)
		{
			// When this setting is on, every action shows the form.
			if (FM.Common.Caching.UserCache.Instance.Settings.ShowTimeRegistrationAndCommentOnComplete)
			{
				//if this setting is chosen, it should not skip this page
				return;
			}

			//some actions are send imediately, without showing the settings page
			switch (action)
			{
				case WorkOrderMobileAction.CompletedByWorker:
				case WorkOrderMobileAction.CompleteAndClose:
				case WorkOrderMobileAction.RejectAndClose:
				case WorkOrderMobileAction.RejectCompletion:
				case WorkOrderMobileAction.AcceptCompletion:
				case WorkOrderMobileAction.ExternalCompleted:
				case WorkOrderMobileAction.ExternalRejected:
				case WorkOrderMobileAction.ReopenWorkOrder:
				case WorkOrderMobileAction.ApproveOrder:
				case WorkOrderMobileAction.RejectOrder:
				case WorkOrderMobileAction.CancelOrder:
				case WorkOrderMobileAction.EmployeeCompleted:
				case WorkOrderMobileAction.EmployeeAccepted:
				case WorkOrderMobileAction.ExternalStarted:
				case WorkOrderMobileAction.DispatcherRejectEmployeeCompletion:
					// The page is still being constructed and nothing has pushed it yet.
					// SendHandler is removed first so Send does not trigger Send_Clicked and pop a
					// page that isn't shown.
					this.PushToNavigation = false;
					this.ViewModel.SendHandler -= Send_Clicked;
					this.ViewModel.Send();
					break;
			}
		}

		/// <summary>
		/// Maps each action to its view model. TakeOnPlanning, StartHelpDesk and any unlisted
		/// action throw ArgumentException. RejectHelpDesk uses only the ticket.
		/// SendMessageToReporter, Email and ReopenWorkOrder receive both the work order and the
		/// ticket.
		/// </summary>
		private PMActionViewModel GetViewModel(WorkOrderMobileAction action, WorkOrderMobile workOrder, TicketMobile helpDesk)
		{
			switch (action)
			{
				case WorkOrderMobileAction.TakeOnPlanning:
				case WorkOrderMobileAction.StartHelpDesk:
					throw new ArgumentException("You should use EditTaskPage when editing a WorkOrder or starting a HelpDesk");

				case WorkOrderMobileAction.AddTimeConsumption:
					return new ViewModels.EditWorkOrderAction.AddTimeConsumptionViewModel(workOrder);

				case WorkOrderMobileAction.SendMessageToReporter:
				case WorkOrderMobileAction.Email:
					return new ViewModels.EditWorkOrderAction.SendMessageToReporterViewModel(workOrder, helpDesk);

				case WorkOrderMobileAction.SendMessageToCustomer:
					return new ViewModels.EditWorkOrderAction.SendMessageToCustomerViewModel(workOrder);

				case WorkOrderMobileAction.SendMessageToExternal:
				case WorkOrderMobileAction.RequestPrice:
					return new ViewModels.EditWorkOrderAction.SendMessageToExternalViewModel(workOrder);

				case WorkOrderMobileAction.ReopenWorkOrder:
					return new ViewModels.EditWorkOrderAction.ReopenWorkOrderViewModel(workOrder, helpDesk);

				case WorkOrderMobileAction.AddNote:
				case WorkOrderMobileAction.Comment:
					return new ViewModels.EditWorkOrderAction.AddNoteViewModel(workOrder);

				case WorkOrderMobileAction.CompleteAndClose:
					return new ViewModels.EditWorkOrderAction.CompleteAndCloseViewModel(workOrder);

				case WorkOrderMobileAction.RejectAndClose:
				case WorkOrderMobileAction.Reject:
					return new ViewModels.EditWorkOrderAction.RejectAndCloseViewModel(workOrder);

				case WorkOrderMobileAction.RejectCompletion:
					return new ViewModels.EditWorkOrderAction.RejectCompletionViewModel(workOrder);

				case WorkOrderMobileAction.AcceptCompletion:
					return new ViewModels.EditWorkOrderAction.AcceptCompletionViewModel(workOrder);

				case WorkOrderMobileAction.ExternalCompleted:
					return new ViewModels.EditWorkOrderAction.ExternalCompletedViewModel(workOrder);

				case WorkOrderMobileAction.ExternalRejected:
					return new ViewModels.EditWorkOrderAction.ExternalRejectedViewModel(workOrder);

				case WorkOrderMobileAction.RejectHelpDesk:
					return new ViewModels.EditWorkOrderAction.RejectHelpDeskViewModel(helpDesk);

				case WorkOrderMobileAction.ExternalApproveOrder:
					return new ViewModels.EditWorkOrderAction.ExternalApproveOrderViewModel(workOrder);

				case WorkOrderMobileAction.EmployeeCompleted:
					return new ViewModels.EditWorkOrderAction.EmployeeCompleteAndSendToDispatcherViewModel(workOrder);

				case WorkOrderMobileAction.EmployeeAccepted:
					return new ViewModels.EditWorkOrderAction.EmployeeCompletionAcceptedByDispatcherViewModel(workOrder);

				case WorkOrderMobileAction.ExternalStarted:
					return new ViewModels.EditWorkOrderAction.ExternalSendToDispatcherViewModel(workOrder);

				case WorkOrderMobileAction.DispatcherRejectEmployeeCompletion:
					return new ViewModels.EditWorkOrderAction.DispatcherRejectEmployeeCompletionViewModel(workOrder);

				case WorkOrderMobileAction.AssignToEmployee:
					return new ViewModels.EditWorkOrderAction.AssignToEmployeeViewModel(workOrder);

				default:
					throw new ArgumentException("ViewModel could not be constructed for action: " + action);
			}
		}

		private void Send_Clicked(object sender, EventArgs e)
		{
			// Raised through SendHandler after a send, and closes the modal form.
			this.Navigation.PopModalAsyncFixed();
		}

		private void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
		{
			// For missing fields ["Comment", "Time"], the message is the translated prefix, then
			// ":", a blank line, and "Comment, Time".
			string missingFieldsStr = Language.Translate("The following fields are required") + ":" + "\n\n" + string.Join(", ", missingFields);
			this.DisplayAlert(Language.Translate("Missing fields"), missingFieldsStr, Language.Translate("OK"));
		}

		private void DisplayError(object sender, List<string> texts)
		{
			// The list must hold at least two entries: the first is the alert title and the second
			// is the message.
			DisplayAlert(texts[0], texts[1], Language.Translate("OK"));
		}

		private void NavigateToPage(object sender, Page page)
		{
			this.Navigation.PushAsyncFixed(page);
		}

		private void PopPage(object sender, EventArgs e)
		{
			// Pops only when the stack has at least one page.
			if(this.Navigation.NavigationStack.Count > 0)
			{
				this.Navigation.PopAsyncFixed();
			}
		}

		/// <summary>
		/// With exactly one help-desk object, this registers WorkOrder.HelpdeskInfos[0] directly.
		/// With more than one, the user picks from a list. With none, nothing happens.
		/// </summary>
		private async void AddReportingClicked(object sender, EventArgs e)
		{
			//if workorder has multiple helpdeskinfos, start selection page
			if (ViewModel.HelpDeskObjects.Count == 1)
			{
				await RegisterHelpDeskForObject(ViewModel.WorkOrder.HelpdeskInfos[0]);
			}
			else if (ViewModel.HelpDeskObjects.Count > 1)
			{
				//create selection page
				string title = "";

				//get planplace type for now
				CalbedexFmObjectTypeEnum objectType = ViewModel.HelpDeskObjects[0].ObjectType;

				// The title comes from the first object's type only. Any type not listed leaves
				// the title empty.
				switch (objectType)
				{
					case CalbedexFmObjectTypeEnum.BuildingComponent:
						title = L.T("Select asset");
						break;

					case CalbedexFmObjectTypeEnum.CompositeBuilding:
						title = L.T("Select building");
						break;

					case CalbedexFmObjectTypeEnum.Space:
						title = L.T("Select room");
						break;
				}


				// ID carries MasterID so that HelpDeskObjectSelected can find the chosen object
				// again. Items are sorted by their display name.
				List<ListItem> items = ViewModel.HelpDeskObjects.Select(x =>
				{
					return new ListItem()
					{
						ID = x.MasterID,
						Name = x.GetTitle(),
						Detail = x.GetDetail(", "),
					};
				}).OrderBy(x => x.Name).ToList();

				SelectItemPage selectObjectPage = new SelectItemPage(title, items);
				// Unsubscribed in HelpDeskObjectSelected, so each selection page raises this
				// handler at most once.
				selectObjectPage.ItemSelected += HelpDeskObjectSelected;

				await this.Navigation.PushAsyncFixed(selectObjectPage);
			}
		}

		private async void HelpDeskObjectSelected(object sender, ListItem e)
		{
			((SelectItemPage)sender).ItemSelected -= HelpDeskObjectSelected;
			// The selection page is removed before the ticket editor is opened modally.
			await this.Navigation.PopAsyncFixed();

			// Matches on MasterID. If several objects share an ID, the first one in
			// HelpDeskObjects wins. If none match, the result is null.
			HelpdeskObjectInfo objectInfo = ViewModel.HelpDeskObjects.FirstOrDefault(x => x.MasterID == e.ID);
			await RegisterHelpDeskForObject(objectInfo);
		}

		private async Task RegisterHelpDeskForObject(HelpdeskObjectInfo helpdeskInfo)
		{
			// A report can only be opened when the topic cache returns at least one topic for this
			// object.
			if (TopicCache.Instance.GetTopics(helpdeskInfo).Any())
			{
				//get building for editticketpage
				Building b = BuildingCache.Instance.GetBuilding(helpdeskInfo.BuildingMasterId);
				// The building is looked up by the object's BuildingMasterId and handed to the
				// ticket view model together with the object.
				await this.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditTicketPage(new EditTicketViewModel(helpdeskInfo, b))));
			}
			else
			{
				// Shown instead of the editor when no topics exist for the object.
				await DisplayAlert(L.T("Send report unavailable"), L.T("A report can not be sent for this work order"), L.T("OK"));
			}
		}
	}
}
