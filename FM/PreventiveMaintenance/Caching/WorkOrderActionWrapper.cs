/*
 * Bundles a work order with its mobile action and a time consumption record.
 */
using FM.Service;

namespace FM.PreventiveMaintenance.Caching
{
	public class WorkOrderActionWrapper
	{
		public WorkOrderMobile WorkOrderMobile { get; set; }
		public WorkOrderMobileAction Action { get; set; }
		public TimeConsumptionMobile TimeConsumptionMobile { get; set; }
	}
}
