/*
 * Queued sync action that sends a help-desk update. Process first calls the custom service for the
 * action's Auth. If that call fails, it retries through WS.S and reports failure only when the
 * second call fails as well.
 */
using FM.Service;
using Common.Caching.Synchronization;

namespace FM.PreventiveMaintenance.Caching
{
	public class HelpDeskAction : SyncAction<HelpDeskActionWrapper>
	{
		public HelpDeskAction()
		{
		}

		public HelpDeskAction(HelpDeskMobile helpDesk, HelpDeskMobileAction action)
		{
			Data = new HelpDeskActionWrapper()
			{
				HelpDeskMobile = helpDesk,
				Action = action
			};
			ObjectID = helpDesk.MasterID;
		}

		public override void Process()
		{
			WS.GetCustomService(Auth).BeginUpdateHelpDesk(Data.HelpDeskMobile, (e, x) =>
			{
				WS.S.BeginUpdateHelpDesk(Data.HelpDeskMobile, (e2, x2) =>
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
