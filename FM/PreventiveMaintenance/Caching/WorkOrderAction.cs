/*
 * Wraps one pending work-order change as a synchronization action and sends it to the web service
 * when processed. The constructors pack the work order, or a time-consumption record, into the
 * wrapper with its action kind and key the action by the work order's MasterID. Process picks the
 * service call from the action kind. It tries the custom service for the current Auth first and
 * repeats the same call on WS.S if that reports an error. Success on either path dispatches
 * success.
 */
using FM.Service;
using FM.PreventiveMaintenance.Utilities;
using Common.Caching.Synchronization;
using WS = FM.Service.WS;

namespace FM.PreventiveMaintenance.Caching
{
	public class WorkOrderAction : SyncAction<WorkOrderActionWrapper>
	{

		/// <summary>
		/// Leaves Data unset; Process reads Data.Action, so Data must be assigned before it runs.
		/// </summary>
		public WorkOrderAction()
		{
		}

		/// <summary>
		/// Unlike the other constructor, this leaves workOrderMobile.Action unchanged; only the
		/// wrapper records AddTimeConsumption.
		/// </summary>
		public WorkOrderAction(WorkOrderMobile workOrderMobile, TimeConsumptionMobile timeConsumptionMobile)
		{
			Data = new WorkOrderActionWrapper()
			{
				WorkOrderMobile = workOrderMobile,
				Action = WorkOrderMobileAction.AddTimeConsumption,
				TimeConsumptionMobile = timeConsumptionMobile
			};
			ObjectID = workOrderMobile.MasterID;
		}

		public WorkOrderAction(WorkOrderMobile workOrder, WorkOrderMobileAction action = WorkOrderMobileAction.Edit)
		{
			// The action kind is also converted onto the work order itself. The default Edit kind
			// later falls to the default branch of Process, which sends an update.
			workOrder.Action = WorkOrderUtilities.MobileActionToAction(action);
			Data = new WorkOrderActionWrapper()
			{
				WorkOrderMobile = workOrder,
				Action = action
			};
			ObjectID = workOrder.MasterID;
		}

		public override void Process()
		{
			switch (Data.Action)
			{
				case WorkOrderMobileAction.SendMessageToReporter:
				// All three message kinds share one call; the work order itself carries which
				// recipient is meant.
				case WorkOrderMobileAction.SendMessageToExternal:
				case WorkOrderMobileAction.SendMessageToCustomer:
					// The error callback comes first and the success callback second. The first
					// error (e) is not passed on; it only starts the retry on WS.S, and only that
					// retry's error reaches DispatchProcessFailedEvent.
					WS.GetCustomService(Auth).BeginSendMessageForWorkOrder(Data.WorkOrderMobile, (e, x) =>
					{
						WS.S.BeginSendMessageForWorkOrder(Data.WorkOrderMobile, (e2, x2) =>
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
					break;

				case WorkOrderMobileAction.AddNote:
					WS.GetCustomService(Auth).BeginAddInformationForWorkOrder(Data.WorkOrderMobile, (e, x) =>
					{
						WS.S.BeginAddInformationForWorkOrder(Data.WorkOrderMobile, (e2, x2) =>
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
					break;

				case WorkOrderMobileAction.AssignToEmployee:
					WS.GetCustomService(Auth).BeginAssignToEmployeeForWorkOrder(Data.WorkOrderMobile, (e, x) =>
					{
						WS.S.BeginAssignToEmployeeForWorkOrder(Data.WorkOrderMobile, (e2, x2) =>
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
					break;

				case WorkOrderMobileAction.AddTimeConsumption:
					// Sends only the time-consumption record; the work order is held in Data but
					// not sent here.
					WS.GetCustomService(Auth).BeginAddTimeConsumptionForWorkOrder(Data.TimeConsumptionMobile, (e, x) =>
					{
						WS.S.BeginAddTimeConsumptionForWorkOrder(Data.TimeConsumptionMobile, (e2, x2) =>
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
					break;

				default:
					WS.GetCustomService(Auth).BeginUpdateWorkOrder(Data.WorkOrderMobile, (e, x) =>
					{
						WS.S.BeginUpdateWorkOrder(Data.WorkOrderMobile, (e2, x2) =>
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
					break;
			}
		}
	}
}
