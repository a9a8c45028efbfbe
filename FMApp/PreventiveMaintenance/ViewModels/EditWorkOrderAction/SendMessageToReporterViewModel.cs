/*
 * Collects a message and optional photos for the reporter and sends them through one of two
 * outboxes. When a work order was supplied, the message goes out as a work-order action; otherwise
 * it is sent for the help-desk ticket. The form binds a required text entry and a photo entry to
 * MessageToReporter and Photos by name. IsValid rejects a blank message, and Persist writes the
 * values onto whichever target is used before queuing.
 */
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Common.Utilities;
using System;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class SendMessageToReporterViewModel : PMActionViewModel
	{
		#region New properties

		private string _messageToReporter;
		public string MessageToReporter
		{
			get => _messageToReporter;
			set
			{
				if (string.Equals(_messageToReporter, value, StringComparison.Ordinal))
					return;

				_messageToReporter = value;
				OnPropertyChanged(nameof(MessageToReporter));
			}
		}

		private ObservableCollection<DocumentFile> _photos = new ObservableCollection<DocumentFile>();

		public ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				if (Equals(_photos, value))
					return;

				_photos = value;
				OnPropertyChanged(nameof(Photos));
			}
		}
		#endregion

		/// <summary>
		/// Either argument may be given. Persist checks WorkOrder first, and HelpDesk is used only
		/// when WorkOrder is null.
		/// </summary>
		public SendMessageToReporterViewModel(WorkOrderMobile workOrder, TicketMobile helpDesk)
			: base()
		{
			WorkOrder = workOrder;
			HelpDesk = helpDesk;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var allSections = new List<FormSection>();

			allSections.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>
				{
					new TextMultiLineFormEntry(this, nameof(MessageToReporter), "")
					{
						Label = Language.Translate("Message to reporter"),
						MinimumLines = 3,
						IsRequired = true
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			return allSections;
		}

		protected override void Persist()
		{
			// Trimming writes back through the setter, so the form sees the trimmed text. A
			// message like " hi " becomes "hi" and raises PropertyChanged.
			MessageToReporter = MessageToReporter?.Trim();
			// A non-null work order takes priority even if a help-desk ticket was also passed.
			if (WorkOrder != null)
			{
				#region Work Order
				WorkOrder.MessageToReporter = MessageToReporter;
				// Files become MobilePhoto byte arrays. With no photos this assigns an empty list.
				WorkOrder.Photos = Photos.Select(x => new MobilePhoto()
				{
					Data = x.FileBytes
				}).ToList();

				var sendAction = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.SendMessageToReporter);
				Outbox<WorkOrderAction>.Instance.AddAction(sendAction);
				Outbox<WorkOrderAction>.Instance.Fire();
				#endregion
			}
			else
			{
				#region Help Desk
				// The ticket branch mirrors the work-order branch but uses TicketAction and its
				// own outbox, so each kind of item is queued separately.
				HelpDesk.MessageToReporter = MessageToReporter;
				HelpDesk.Photos = Photos.Select(x => new MobilePhoto()
				{
					Data = x.FileBytes
				}).ToList();

				var sendAction = new TicketAction(HelpDesk, TicketMobileAction.SendMessageToReporter);
				Outbox<TicketAction>.Instance.AddAction(sendAction);
				Outbox<TicketAction>.Instance.Fire();
				#endregion
			}
		}

		protected override bool IsValid(List<string> missingFields)
		{
			if (string.IsNullOrWhiteSpace(MessageToReporter))
			{
				// On iOS the missing field is named in the list. Elsewhere a property change is
				// raised for the message, and the list gets no entry.
				if (Device.RuntimePlatform == Device.iOS)
				{
					missingFields.Add(Language.Translate("Message"));
				}
				else
				{
					OnPropertyChanged(nameof(MessageToReporter));
				}
				return false;
			}

			return true;
		}
	}
}
