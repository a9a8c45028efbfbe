/*
 * Handles reopening, which takes one of two paths depending on whether a work order was supplied.
 * With a work order, the form offers a note and photos, plus a reporter message and an "Internal
 * note" label when a help desk ticket is linked, and Persist queues a ReopenWorkOrder
 * WorkOrderAction. Without one, the form offers only a reporter message, and Persist queues a
 * Reject TicketAction for HelpDesk. Both texts are trimmed in place first, so both paths send the
 * same cleaned values. IsValid accepts any input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Models;
using Common.Utilities;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class ReopenWorkOrderViewModel : PMActionViewModel
	{
		string messageToReporter;

		string comment;

		public string MessageToReporter
		{
			get => messageToReporter;
			set
			{
				if (messageToReporter == value)
					return;
				messageToReporter = value;
				OnPropertyChanged();
			}
		}

		public string Comment
		{
			get => comment;
			set
			{
				if (comment == value)
					return;
				comment = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<DocumentFile> Photos
		{
			get => photos;
			set
			{
				if (photos == value)
				{
					return;
				}

				photos = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Empty from the start, so the work order path can map photos even when none were added.
		/// </summary>
		ObservableCollection<DocumentFile> photos = new ObservableCollection<DocumentFile>();

        /// <summary>
        /// At least one argument must be non-null, since Persist and GetFormItems use HelpDesk
        /// whenever WorkOrder is null.
        /// </summary>
        public ReopenWorkOrderViewModel(WorkOrderMobile workOrder, TicketMobile helpDesk)
        {
            WorkOrder = workOrder;
            HelpDesk = helpDesk;
        }

        protected override void Persist()
        {
            // Trimming through the setters updates the bound entries too, raising a change only
            // when trimming altered the text, such as " hi " becoming "hi".
            MessageToReporter = MessageToReporter?.Trim();
            Comment = Comment?.Trim();

			// A null WorkOrder selects the ticket path, even if a work order could be reached
			// through the ticket.
			if (WorkOrder != null)
            {
				WorkOrder.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();
				WorkOrder.MessageToReporter = MessageToReporter;
				WorkOrder.CompletionMessage = Comment;

                WorkOrderAction woAction = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.ReopenWorkOrder);
                Outbox<WorkOrderAction>.Instance.AddAction(woAction);
                Outbox<WorkOrderAction>.Instance.Fire(false);
            }
            else
            {
				// On this path only the reporter message is sent, and the comment and photos are
				// not used.
				HelpDesk.MessageToReporter = MessageToReporter;

				TicketAction helpDeskAction = new TicketAction(HelpDesk, TicketMobileAction.Reject);
				Outbox<TicketAction>.Instance.AddAction(helpDeskAction);
				Outbox<TicketAction>.Instance.Fire(false);
			}
        }

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			List<FormEntry> entries;

			if (WorkOrder != null)
			{
				// A linked ticket, or at least one related help desk ID, selects the three-entry
				// form; an empty ID list with no ticket falls through to the plain note form.
				if (HelpDesk != null || (WorkOrder.RelatedHelpDeskMasterIDs != null && WorkOrder.RelatedHelpDeskMasterIDs.Any()))
				{
					entries = new List<FormEntry>
					{
						new TextMultiLineFormEntry(this, nameof(MessageToReporter))
						{
							Label = Language.Translate("Message to reporter"),
							MinimumLines = 1
						},
						new TextMultiLineFormEntry(this, nameof(Comment))
						{
							Label = Language.Translate("Internal note"),
							MinimumLines = 1
						},
						new PhotoFormEntry(page, this, nameof(Photos))
					};
				}
				else
				{
					entries = new List<FormEntry>
					{
						new TextMultiLineFormEntry(this, nameof(Comment))
						{
							Label = Language.Translate("Note"),
							MinimumLines = 1
						},
						new PhotoFormEntry(page, this, nameof(Photos))
					};
				}
			}
			else
			{
				// Matches the ticket path in Persist, which reads only MessageToReporter.
				entries = new List<FormEntry>
				{
					new TextMultiLineFormEntry(this, nameof(MessageToReporter))
					{
						Label = Language.Translate("Message to reporter"),
						MinimumLines = 1
					}
				};
			}

			var result = new List<FormSection>();

			// Title is left unset here, while the other action forms set it to an empty string.
			result.Add(new FormSection
			{
				Children = entries
			});

			return result;
		}

		protected override bool IsValid(List<string> missingFields)
        {
            return true;
        }
    }
}
