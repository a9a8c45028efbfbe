using Service = FM.Service;
using Common.Caching.Synchronization;
using System.Runtime.Serialization.Json;
using Common;
using Common.Caching;

namespace FM.PreventiveMaintenance.Caching
{
    public enum WorkOrderMobileAction
    {
        Unknown = (int) Service.WorkOrderActionEnum.Unknown,
        Edit = (int) Service.WorkOrderActionEnum.Edit,
		Start = (int) Service.WorkOrderActionEnum.Start,
		CompleteAndClose = (int) Service.WorkOrderActionEnum.CompleteAndClose,
		RejectAndClose = (int) Service.WorkOrderActionEnum.RejectAndClose,
		Order = (int) Service.WorkOrderActionEnum.Order,
		CancelExternalOrder = (int) Service.WorkOrderActionEnum.CancelExternalOrder,
        ExternalApproveOrder = (int) Service.WorkOrderActionEnum.ExternalApproveOrder,
		ExternalRejected = (int) Service.WorkOrderActionEnum.ExternalRejected,
        EmployeeCompleteAndSendToDispatcher = (int) Service.WorkOrderActionEnum.EmployeeCompleteAndSendToDispatcher,
        EmployeeCompletionAcceptedByDispatcher = (int) Service.WorkOrderActionEnum.EmployeeCompletionAcceptedByDispatcher,
        DispatcherRejectEmployeeCompletion = (int) Service.WorkOrderActionEnum.DispatcherRejectEmployeeCompletion,
        ExternalSendToDispatcher = (int) Service.WorkOrderActionEnum.ExternalSendToDispatcher,
		ExternalCompleted = (int) Service.WorkOrderActionEnum.ExternalCompleted,
		AcceptCompletion = (int) Service.WorkOrderActionEnum.AcceptCompletion,
		RejectCompletion = (int) Service.WorkOrderActionEnum.RejectCompletion,
		Reopen = (int) Service.WorkOrderActionEnum.Reopen,
        StartOrOrder = (int) Service.WorkOrderActionEnum.StartOrOrder,
        StartHelpDesk = (int) Service.WorkOrderActionEnum.StartHelpDesk,
        RejectHelpDesk = (int) Service.WorkOrderActionEnum.RejectHelpDesk,
        SendMessageToExternal = (int) Service.WorkOrderActionEnum.SendMessageToExternal,
        AddNote = (int) Service.WorkOrderActionEnum.AddInformation,
        SendMessageToCustomer = (int) Service.WorkOrderActionEnum.SendMessageToCustomer,
        SendMessageToReporter = (int) Service.WorkOrderActionEnum.SendMessageToReporter,
        AssignToEmployee = (int) Service.WorkOrderActionEnum.AssignToEmployee,
        AddTimeConsumption = 100,
        DownloadReport = 101,
        CheckInWorkOrder = 102,
		CheckOutWorkOrder = 103
    }
}
