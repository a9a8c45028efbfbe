/*
 * Pairs a help-desk record with an action so that both can be stored in one sync action.
 */
using FM.Service;

namespace FM.PreventiveMaintenance.Caching
{
	public class HelpDeskActionWrapper
	{
		public HelpDeskMobile HelpDeskMobile { get; set; }
		public HelpDeskMobileAction Action { get; set; }
	}
}
