using Service = FM.Service;
using Common.Caching.Synchronization;
using System.Runtime.Serialization.Json;
using Common;
using Common.Caching;

namespace FM.Assets.Caching
{
    public enum AssetMobileAction
    {
        Unknown = (int) Service.AssetActionEnum.Unknown,
        Edit = (int) Service.AssetActionEnum.Edit,
        Delete = (int) Service.AssetActionEnum.Delete,
        AddEnergyMeasurement = (int) Service.AssetActionEnum.AddEnergyMeasurement,
        ShowCompletedTask = (int) Service.AssetActionEnum.ShowCompletedTask,
        ShowUpcomingTasks = (int) Service.AssetActionEnum.ShowUpcomingTasks,
        AddTaskForAsset = (int) Service.AssetActionEnum.AddTaskForAsset,
        AddReportingForAsset = (int) Service.AssetActionEnum.AddReportingForAsset,
        ShowRecurringWorkOrders = 8,
        ShowServiceAgreements = 9,
        AddMeasurement,
        AddReading,
        AddTicket,
        AddWorkOrder,
        CheckLists,
        CreateWorkOrder,
        NewTicket,
        None,
        RecurringWorkOrders,
        Recurrings,
        Remove,
        ServiceAgreements,
        ShowUpcomingWorkOrders,
        ShowWorkOrderHistory,
        WorkOrders,
    }
}
