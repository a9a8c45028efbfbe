/*
 * Pairs a ticket with the mobile action that produced it.
 */
using FM.Service;

namespace FM.PreventiveMaintenance.Caching
{
	public class TicketActionWrapper
	{
		public TicketMobile TicketMobile { get; set; }
		public TicketMobileAction Action { get; set; }
	}
}
