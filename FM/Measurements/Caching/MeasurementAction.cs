/*
 * Queued sync action that sends an energy measurement through the custom service for its Auth. If
 * that call fails, it retries once through WS.S and reports success or failure from whichever call
 * finishes the job.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using FM.Service;

namespace FM.Measurements.Caching {
    public class MeasurementAction : SyncAction<MeasurementMobile> {
        public MeasurementAction() { }
        public MeasurementAction(MeasurementMobile Measurement) {
            Data = Measurement;

        }
        public override void Process() {
            // The first call's error is dropped, and only a failure of the fallback call is
            // dispatched as failed.
            WS.GetCustomService(Auth).BeginUpdateEnergyMeasurement(Data, (_, xml) => {

                WS.S.BeginUpdateEnergyMeasurement(Data, (e, x) => {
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
