/*
 * Queues an image registration update for synchronization, keyed by its MasterID.
 */
using Common.Caching.Synchronization;
using FM.Service;
using static FM.Service.WS;

namespace FM.Assets.Caching
{
    public class ImageRegistrationAction : SyncAction<ImageRegistrationMobile>
	{
		public ImageRegistrationAction()
		{
		}

		public ImageRegistrationAction(ImageRegistrationMobile imgReg)
		{
			Data = imgReg;
			ObjectID = imgReg.MasterID;
		}

		/// <summary>
		/// The custom service is tried first; its failure falls back to the standard service, and
		/// only that fallback's error is dispatched.
		/// </summary>
		public override void Process()
		{
			WS.GetCustomService(Auth).BeginUpdateImageRegistration(Data, (e, _) =>
			{
				S.BeginUpdateImageRegistration(Data, (e2, x2) => 
				{
					DispatchProcessFailedEvent(e2);
				}, r2 => 
				{ 
					DispatchProcessSucceededEvent(); 
				});
			}, r => DispatchProcessSucceededEvent());
		}
	}
}
