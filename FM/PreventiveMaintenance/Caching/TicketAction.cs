/*
 * Wraps a ticket change as a sync action: the constructor records on the ticket which server
 * action it means and keys the sync action by the ticket's MasterID, and Process later sends that
 * ticket.
 */
using FM.Service;
using Common.Caching.Synchronization;

namespace FM.PreventiveMaintenance.Caching
{
	public class TicketAction : SyncAction<TicketActionWrapper>
	{
		public TicketAction()
		{
		}

		public TicketAction(TicketMobile ticket, TicketMobileAction action)
		{
			// Changes the passed ticket itself. Both message actions map to SendMessageToReporter,
			// and any action not listed becomes Edit.
			switch (action)
			{
				case TicketMobileAction.Start:
					ticket.Action = WorkOrderActionEnum.Start;
					break;
				case TicketMobileAction.Delete:
					ticket.Action = WorkOrderActionEnum.Delete;
					break;
				case TicketMobileAction.Reject:
					ticket.Action = WorkOrderActionEnum.Reject;
					break;
				case TicketMobileAction.SendMessage:
				case TicketMobileAction.SendMessageToReporter:
					ticket.Action = WorkOrderActionEnum.SendMessageToReporter;
					break;
				default:
					ticket.Action = WorkOrderActionEnum.Edit;
					break;
			}
			Data = new TicketActionWrapper()
			{
				TicketMobile = ticket,
				Action = action
			};
			ObjectID = ticket.MasterID;
		}

		public override void Process()
		{
			// On error the same ticket is resent through WS.S, and only that second error is
			// reported as a failure.
			WS.GetCustomService(Auth).BeginUpdateTicket(Data.TicketMobile, (e, x) =>
			{
				WS.S.BeginUpdateTicket(Data.TicketMobile, (e2, x2) =>
				{
					DispatchProcessFailedEvent(e2);
				}, r2 =>
				{
					DispatchProcessSucceededEvent();
				});
			}, r =>
			{
				DispatchProcessSucceededEvent();
			});
		}
	}
}
