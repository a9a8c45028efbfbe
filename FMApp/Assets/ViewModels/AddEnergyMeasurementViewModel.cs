/*
 * Collects a reading for one meter. Validate, bound to SendCommand, raises one prompt event for a
 * missing value, a negative value, or a value below the latest reading. Otherwise it calls Send,
 * which queues a MeasurementAction in the outbox, fires it and raises SendHandler. Send is public
 * and does no checks of its own, so a caller that skips Validate must make sure MeterValue has a
 * value, or MeterValue.Value throws.
 */
using System;
using System.Windows.Input;
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.ViewModels;
using FM.Measurements.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class AddEnergyMeasurementViewModel : ViewModelBase
    {
        public event EventHandler SendHandler;
        public event EventHandler PromptOverflowHandler;
        public event EventHandler PromptUnderflowHandler;
        public event EventHandler PromptMissingValue;

        public MeterMobile meterMobile;

        public ICommand SendCommand { get; }

        public AddEnergyMeasurementViewModel(MeterMobile meter)
        {
            meterMobile = meter;
            PageTitle = L.T("Add reading");
            SendCommand = new Command(Validate);
        }

        double? meterValue;
        public double? MeterValue
        {
            get { return meterValue; }
            set { meterValue = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Defaults to today and the current time of day as they are when the view model is
        /// created.
        /// </summary>
        DateTime? measurementDate = DateTime.Today;
        public DateTime? MeasurementDate
        {
            get { return measurementDate; }
            set { measurementDate = value; OnPropertyChanged(); }
        }

        TimeSpan measurementTime = DateTime.Now.TimeOfDay;
        public TimeSpan MeasurementTime
        {
            get { return measurementTime; }
            set { measurementTime = value; OnPropertyChanged(); }
        }

        public string MeterNumber => meterMobile.MeterNumber;

        public string MeterType => meterMobile.MeterType;

        /// <summary>
        /// Shows the latest value followed by its date, converted to local time and formatted as a
        /// short date. When there is no latest value it shows the localized "None".
        /// </summary>
        public string LatestMeasurement => meterMobile.LatestMeasurementValue.HasValue
            ? meterMobile.LatestMeasurementValue + " (" + meterMobile.LatestMeasurementDate?.ToLocalTime().ToString("d") + ")"
            : L.T("None");

        void Validate()
        {
            if (!MeterValue.HasValue)
                PromptMissingValue?.Invoke(this, EventArgs.Empty);
            else if (MeterValue < 0)
                PromptUnderflowHandler?.Invoke(this, EventArgs.Empty);
            else if (MeterValue < meterMobile.LatestMeasurementValue)
                PromptOverflowHandler?.Invoke(this, EventArgs.Empty);
            else
                Send();
        }

        public void Send()
        {
            var measurement = new MeasurementMobile
            {
                MeterMasterID = meterMobile.MasterID,
                MeasurementValue = MeterValue.Value,
                MeasurementDate = (MeasurementDate ?? DateTime.Today).Date + MeasurementTime
            };
            Outbox<MeasurementAction>.Instance.AddAction(new MeasurementAction(measurement));
            Outbox<MeasurementAction>.Instance.Fire();

            SendHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
