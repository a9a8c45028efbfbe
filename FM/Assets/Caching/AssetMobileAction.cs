/*
 * Asset action codes whose first eight values are cast from the service's asset action enum, so
 * converting between the two enums keeps the meaning of those values. All other names are aliases
 * sharing those values, except two literal codes and None at -1.
 */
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
        /// <summary>
        /// These two are literal numbers rather than taken from the service enum, so they do not
        /// follow changes made there.
        /// </summary>
        ShowRecurringWorkOrders = 8,
        ShowServiceAgreements = 9,
        /// <summary>
        /// Aliases share their target's value, so ToString on such a value may return either name,
        /// and a switch cannot list both as case labels.
        /// </summary>
        AddMeasurement = AddEnergyMeasurement,
        AddReading = AddEnergyMeasurement,
        AddTicket = AddReportingForAsset,
        AddWorkOrder = AddTaskForAsset,
        CheckLists = ShowUpcomingTasks,
        CreateWorkOrder = AddTaskForAsset,
        NewTicket = AddReportingForAsset,
        None = -1,
        RecurringWorkOrders = ShowRecurringWorkOrders,
        Recurrings = ShowRecurringWorkOrders,
        Remove = Delete,
        ServiceAgreements = ShowServiceAgreements,
        ShowUpcomingWorkOrders = ShowUpcomingTasks,
        ShowWorkOrderHistory = ShowCompletedTask,
        WorkOrders = ShowCompletedTask,
    }
}
