/*
 * Queued sync action that sends an updated asset through the custom service for its Auth. If that
 * call fails it retries once through WS.S. Only a failure of the retry is reported as failed.
 */
using Common.Caching.Synchronization;
using FM.Service;

namespace FM.Assets.Caching {
	public class AssetAction : SyncAction<AssetMobile> {
		public AssetAction() { }
		public AssetAction(AssetMobile asset) {
			Data = asset;
			ObjectID = asset.MasterID;
		}

		public override void Process() {
			// The first call's error is discarded, and only the fallback's exception reaches
			// DispatchProcessFailedEvent.
			WS.GetCustomService(Auth).BeginUpdateAsset(Data, (_, xml) => {
				WS.S.BeginUpdateAsset(Data, (e, x) => {
					DispatchProcessFailedEvent(e);
				}, r => {
					DispatchProcessSucceededEvent();
				});
			}, r => {
				DispatchProcessSucceededEvent();
			});
		}
	}
}
