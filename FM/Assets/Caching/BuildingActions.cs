/*
 * Synchronizes one building update, trying the custom service first and the standard service only
 * if that fails; only the second call's error is reported.
 */
using Common.Caching.Synchronization;
using FM.Service;
using static FM.Service.WS;

namespace FM.Assets.Caching
{
	public class BuildingAction : SyncAction<BuildingInfo>
	{
		public BuildingAction()
		{
		}

		public BuildingAction(BuildingInfo Building)
		{
			Data = Building;
			ObjectID = Building.MasterID;
		}

		public override void Process()
		{
			WS.GetCustomService(Auth).BeginUpdateBuilding(Data, (e, _) =>
			{
				S.BeginUpdateBuilding(Data, (e2, x2) => DispatchProcessFailedEvent(e2), r2 => DispatchProcessSucceededEvent());
			}, r => DispatchProcessSucceededEvent());
		}
	}
}
