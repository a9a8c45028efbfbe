/*
 * Rejects a help desk ticket with a message to the reporter and an internal reason, and queues the
 * rejection. The form has two multi-line entries bound to the two text properties, with no photo
 * entry. Persist copies both texts onto the ticket given to the constructor, then adds a Reject
 * TicketAction to the TicketAction outbox and fires it. IsValid always passes, so both texts may
 * be empty.
 */
using System.Collections.Generic;
using Common.Caching.Synchronization;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Utilities;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class RejectHelpDeskViewModel : PMActionViewModel
	{
		/// <summary>
		/// The ticket is set once in the constructor and is the object Persist updates.
		/// </summary>
		readonly TicketMobile helpDesk;

		string messageRejectionText;

		string internalRejectionText;

		public string MessageRejectionText
		{
			get => messageRejectionText;
			set
			{
				if (messageRejectionText == value)
					return;
				messageRejectionText = value;
				OnPropertyChanged();
			}
		}

		public string InternalRejectionText
		{
			get => internalRejectionText;
			set
			{
				if (internalRejectionText == value)
					return;
				internalRejectionText = value;
				OnPropertyChanged();
			}
		}

		public RejectHelpDeskViewModel(TicketMobile helpDesk)
		{
			this.helpDesk = helpDesk;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var result = new List<FormSection>();

			result.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>
				{
					new TextMultiLineFormEntry(this, nameof(MessageRejectionText))
					{
						Label = Language.Translate("Rejection message"),
						MinimumLines = 1
					},
					new TextMultiLineFormEntry (this, nameof(InternalRejectionText))
					{
						Label = Language.Translate("Reason (internal)"),
						MinimumLines = 1
					}
				}
			});

			return result;
		}

		protected override void Persist()
		{
			// The texts are copied as entered, with no trimming, and a text left unset is copied
			// as null.
			helpDesk.MessageToReporter = MessageRejectionText;
            helpDesk.InternalRejectionText = InternalRejectionText;

			// The action is built only after both texts are on the ticket.
			var helpDeskAction = new TicketAction(helpDesk, TicketMobileAction.Reject);
			Outbox<TicketAction>.Instance.AddAction(helpDeskAction);
			Outbox<TicketAction>.Instance.Fire(false);
		}

		protected override bool IsValid(List<string> missingFields)
		{
			return true;
		}
	}
}
