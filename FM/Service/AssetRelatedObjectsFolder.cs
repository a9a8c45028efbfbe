/*
 * Groups four lists of work order list items for one asset: history, upcoming, recurring and
 * service agreements, each null until assigned.
 */
namespace FM.Service
{
    using System.Collections.Generic;
    using System.Reflection;
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class AssetRelatedObjectsFolder
    {
        #region Properties
        public List<WorkOrderListItem> HistoryWorkOrders { get; set; }

        public List<WorkOrderListItem> UpcomingWorkOrders { get; set; }

        public List<WorkOrderListItem> RecurringWorkOrders { get; set; }

        /// <summary>
        /// Service agreements reuse the work order list item type rather than a type of their own.
        /// </summary>
        public List<WorkOrderListItem> ServiceAgreements { get; set; }
        #endregion

    }
}
