/*
 * Converts work order enums to display text and back, maps mobile actions onto
 * WorkOrderActionEnum, picks an icon for an action's display name, and lists the actions an
 * external executor may take on a work order. Text for statuses, due filters and most actions
 * comes from ToText, which turns an enum name into a sentence, and is then passed through L.T. The
 * reverse lookups compare against that same text, so they only match strings these methods
 * produced. DisplayNameToImage chains DisplayNameToAction and MobileActionToAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Utilities;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FM.PreventiveMaintenance.Utilities
{
	public static class WorkOrderUtilities
	{
		// "OrderedAwaitingExternal" → "Ordered awaiting external", "Due_this_week" → "Due this week"
		static string ToText(Enum value)
		{
			// Underscores become spaces first. The lookbehind and lookahead pair then inserts a
			// space at each lower-to-upper boundary without consuming characters, so a run of
			// capitals such as "PDF" gets no spaces inside it.
			var words = Regex.Replace(value.ToString().Replace('_', ' '), "(?<=[a-z])(?=[A-Z])", " ");
			// Keeps the first character's case and lowercases the rest, so "StartedExternal"
			// becomes "Started external".
			return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
		}

		public static string StatusToString(WorkOrderStatusEnum status)
		{
			return L.T(ToText(status));
		}

		public static string PriorityToString(WorkOrderPriority priority)
		{
			// A null priority gives an empty string instead of throwing.
			return priority?.Name ?? "";
		}

		public static string DueFilterToString(WorkOrderDueFilterEnum dueFilter)
		{
			return L.T(ToText(dueFilter));
		}

		public static WorkOrderDueFilterEnum StringToDueFilter(string text)
		{
			// Tries every due filter in enum order and returns the first whose translated text
			// equals text exactly. Text that matches none falls back to All.
			return Enum.GetValues(typeof(WorkOrderDueFilterEnum)).Cast<WorkOrderDueFilterEnum>().FirstOrDefault(x => DueFilterToString(x) == text, WorkOrderDueFilterEnum.All);
		}

		public static string GetDisplayName(WorkOrderMobileAction action)
		{
			switch (action)
			{
				// One name for the QR actions: the report scans the code and checks in or out, as the work order's state says.
				case WorkOrderMobileAction.CheckIn:
				case WorkOrderMobileAction.CheckOut:
				case WorkOrderMobileAction.QrCode:
				case WorkOrderMobileAction.QrStop:
					return L.T("Check in or out with QR code");
				case WorkOrderMobileAction.Download:
					return L.T("Download PDF report");
				default:
					return L.T(ToText(action));
			}
		}

		public static WorkOrderMobileAction DisplayNameToAction(string displayName)
		{
			// Returns the first value, in ascending numeric order, whose display name matches. The
			// four QR actions share one name, so that name always yields the lowest-valued of
			// them. A name that matches nothing yields the enum's zero value.
			return Enum.GetValues(typeof(WorkOrderMobileAction)).Cast<WorkOrderMobileAction>().FirstOrDefault(x => GetDisplayName(x) == displayName);
		}

		public static ImageStruct DisplayNameToImage(string displayName)
		{
			// An unrecognised name reaches MobileActionToAction as the zero value and is mapped
			// like any other action.
			switch (MobileActionToAction(DisplayNameToAction(displayName)))
			{
				// Rejections, cancellations and deletion get the thumbs-down icon in the error
				// colour.
				case WorkOrderActionEnum.Reject:
				case WorkOrderActionEnum.RejectAndClose:
				case WorkOrderActionEnum.RejectCompletion:
				case WorkOrderActionEnum.RejectHelpDesk:
				case WorkOrderActionEnum.ExternalRejected:
				case WorkOrderActionEnum.DispatcherRejectEmployeeCompletion:
				case WorkOrderActionEnum.Cancel:
				case WorkOrderActionEnum.CancelExternalOrder:
				case WorkOrderActionEnum.Delete:
					return new ImageStruct { ImageSource = "thumbs_down_white.png", ImageColor = CalbedexUtil.ErrorColor };
				// Unknown, edit, information and message actions get the secondary detail icon in
				// the info colour.
				case WorkOrderActionEnum.Unknown:
				case WorkOrderActionEnum.Edit:
				case WorkOrderActionEnum.AddInformation:
				case WorkOrderActionEnum.SendMessageToCustomer:
				case WorkOrderActionEnum.SendMessageToExternal:
				case WorkOrderActionEnum.SendMessageToReporter:
					return new ImageStruct { ImageSource = "DetailButton.png", ImageColor = CalbedexUtil.InfoColor, Secondary = true };
				// Every other action, approvals and completions among them, is shown as a positive
				// thumbs-up.
				default:
					return new ImageStruct { ImageSource = "thumbs_up_white.png", ImageColor = CalbedexUtil.CalbedexGreenColor };
			}
		}

		public static WorkOrderActionEnum MobileActionToAction(WorkOrderMobileAction action)
		{
			// This table covers names that differ between the two enums and several mobile actions
			// that collapse into one server action. Anything not listed falls through to the two
			// fallbacks below.
			switch (action)
			{
				case WorkOrderMobileAction.ChangePM:
				case WorkOrderMobileAction.ChangeTicket:
				case WorkOrderMobileAction.EditRedefinedWorkOrder:
				case WorkOrderMobileAction.TakeOnPlanning:
					return WorkOrderActionEnum.Edit;
				case WorkOrderMobileAction.Add:
				case WorkOrderMobileAction.New:
				case WorkOrderMobileAction.Post:
				case WorkOrderMobileAction.CreateNewWorkOrder:
				case WorkOrderMobileAction.NewWorkOrderFromMobile:
					return WorkOrderActionEnum.Create;
				case WorkOrderMobileAction.Upsert:
					return WorkOrderActionEnum.Save;
				case WorkOrderMobileAction.Comment:
					return WorkOrderActionEnum.AddInformation;
				case WorkOrderMobileAction.Email:
					return WorkOrderActionEnum.SendMessageToReporter;
				case WorkOrderMobileAction.CreateFromTakePhotoQR:
				case WorkOrderMobileAction.StartTicket:
				case WorkOrderMobileAction.HelpDeskClose:
				case WorkOrderMobileAction.HelpDeskCloseSuccess:
					return WorkOrderActionEnum.StartHelpDesk;
				case WorkOrderMobileAction.HelpDeskStop:
					return WorkOrderActionEnum.HelpDeskStopped;
				case WorkOrderMobileAction.DeleteTicket:
					return WorkOrderActionEnum.Delete;
				case WorkOrderMobileAction.Close:
					return WorkOrderActionEnum.CompleteAndClose;
				case WorkOrderMobileAction.InternalApprove:
					return WorkOrderActionEnum.InternalApproved;
				case WorkOrderMobileAction.ApproveOrder:
				case WorkOrderMobileAction.ExternalApprove:
					return WorkOrderActionEnum.ExternalApproveOrder;
				case WorkOrderMobileAction.RejectOrder:
				case WorkOrderMobileAction.ExternalWorkOrderRejected:
					return WorkOrderActionEnum.ExternalRejected;
				case WorkOrderMobileAction.CancelOrder:
					return WorkOrderActionEnum.CancelExternalOrder;
				case WorkOrderMobileAction.ExternalStarted:
				case WorkOrderMobileAction.ExternalWorkOrderSentBackToDispatcher:
					return WorkOrderActionEnum.ExternalSendToDispatcher;
				case WorkOrderMobileAction.CompletedByWorker:
				case WorkOrderMobileAction.CompleteExternalWork:
					return WorkOrderActionEnum.ExternalCompleted;
				case WorkOrderMobileAction.EmployeeCompleted:
					return WorkOrderActionEnum.EmployeeCompleteAndSendToDispatcher;
				case WorkOrderMobileAction.EmployeeAccepted:
				case WorkOrderMobileAction.CompleteEmployeeDeviation:
					return WorkOrderActionEnum.EmployeeCompletionAcceptedByDispatcher;
				case WorkOrderMobileAction.RejectWorkOrderAndClose:
					return WorkOrderActionEnum.RejectAndClose;
				case WorkOrderMobileAction.RejectWorkOrderCompletion:
					return WorkOrderActionEnum.RejectCompletion;
				case WorkOrderMobileAction.ReopenWorkOrder:
					return WorkOrderActionEnum.Reopen;
			}
			// The first fallback matches by number. A mobile action whose underlying value is a
			// defined WorkOrderActionEnum value is cast across, even if the names differ.
			if (Enum.IsDefined(typeof(WorkOrderActionEnum), (int)action))
			{
				return (WorkOrderActionEnum)(int)action;
			}
			// The second fallback matches by name, so only a name present in both enums maps.
			// Anything else becomes Unknown.
			return Enum.TryParse(action.ToString(), out WorkOrderActionEnum result) ? result : WorkOrderActionEnum.Unknown;
		}

		// The actions of an external executor (a supplier's employee or dispatcher) on a work order ordered from the company.
		public static List<WorkOrderMobileAction> GetExternalActions(WorkOrderMobile workOrder)
		{
			// Read from the shared user cache on each call, so the list follows the current user's
			// role.
			var settings = UserCache.Instance.Settings;
			// True for a non-dispatcher at a company that has a dispatcher. Such a user gets
			// EmployeeCompleted and ExternalStarted; a dispatcher, or a user at a company without
			// one, gets ExternalCompleted and SendMessageToCustomer instead.
			var viaDispatcher = settings.CompanyHasDispatcher && !settings.IsDispatcher;
			var actions = new List<WorkOrderMobileAction>();
			// Any status not listed returns an empty list.
			switch (workOrder.Status)
			{
				case WorkOrderStatusEnum.OrderedAwaitingExternal:
					actions.Add(WorkOrderMobileAction.ExternalApproveOrder);
					actions.Add(WorkOrderMobileAction.ExternalRejected);
					break;
				case WorkOrderStatusEnum.OrderedApprovedByExternal:
				case WorkOrderStatusEnum.StartedExternal:
				case WorkOrderStatusEnum.ExternalCompletionRejected:
				case WorkOrderStatusEnum.EmployeeCompletionRejected:
					if (viaDispatcher)
					{
						actions.Add(WorkOrderMobileAction.EmployeeCompleted);
						actions.Add(WorkOrderMobileAction.ExternalStarted);
					}
					else
					{
						actions.Add(WorkOrderMobileAction.ExternalCompleted);
						// Assignment is offered only to a dispatcher.
						if (settings.IsDispatcher)
							actions.Add(WorkOrderMobileAction.AssignToEmployee);
						actions.Add(WorkOrderMobileAction.SendMessageToCustomer);
					}
					// Time and notes are offered in all four working statuses, whichever
					// completion path applies.
					actions.Add(WorkOrderMobileAction.AddTimeConsumption);
					actions.Add(WorkOrderMobileAction.AddNote);
					break;
				case WorkOrderStatusEnum.EmployeeCompletedAwaitingDispatcher:
					// Only a dispatcher may accept or reject an employee's completion; any user
					// here may message the customer.
					if (settings.IsDispatcher)
					{
						actions.Add(WorkOrderMobileAction.EmployeeAccepted);
						actions.Add(WorkOrderMobileAction.DispatcherRejectEmployeeCompletion);
					}
					actions.Add(WorkOrderMobileAction.SendMessageToCustomer);
					break;
			}
			return actions;
		}
	}
}
