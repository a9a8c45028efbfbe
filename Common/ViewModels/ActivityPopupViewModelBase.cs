/*
 * Base view model for a popup that shows a header, a label, optional progress and buttons, and
 * reports through the Closed event how it closed. Subclasses implement Start and may override
 * Stop. Cancelling calls Stop and then raises Cancelled, and the main button raises ButtonClicked
 * by default.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.ViewModels
{
    public abstract class ActivityPopupViewModelBase : ViewModelBase
    {
        /// <summary>
        /// The reason passed with Closed. This class raises only ButtonClicked and Cancelled
        /// itself; the other values are left to subclasses.
        /// </summary>
        public enum ClosedEvent
        {
            Success,
            Completed,
            Close,
            ButtonClicked,
            Cancelled,
            Skip
        }

        public event EventHandler<ClosedEvent> Closed;

        protected ActivityPopupViewModelBase()
        {
            // ButtonCommand has a setter, so a subclass can replace this default, which only
            // raises ButtonClicked.
            ButtonCommand = new Command(ButtonHandler);
            CancelCommand = new Command(() =>
            {
                // Stop runs before the event, so listeners see the work already stopped.
                Stop();
                DispatchClosedEvent(ClosedEvent.Cancelled);
            });
        }

        public abstract void Start();

        public virtual void Stop()
        {
        }

        #region Properties

        string headerLabel;
        public string HeaderLabel
        {
            get { return headerLabel; }
            // Each property setter raises PropertyChanged only when the value actually changes.
            set { if (headerLabel == value) return; headerLabel = value; OnPropertyChanged(); }
        }

        string label;
        public string Label
        {
            get { return label; }
            set { if (label == value) return; label = value; OnPropertyChanged(); }
        }

        string buttonLabel;
        public string ButtonLabel
        {
            get { return buttonLabel; }
            set { if (buttonLabel == value) return; buttonLabel = value; OnPropertyChanged(); }
        }

        bool showButton;
        public bool ShowButton
        {
            get { return showButton; }
            set { if (showButton == value) return; showButton = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The cancel button starts visible, while the main button and the progress bar start
        /// hidden.
        /// </summary>
        bool showCancelButton = true;
        public bool ShowCancelButton
        {
            get { return showCancelButton; }
            set { if (showCancelButton == value) return; showCancelButton = value; OnPropertyChanged(); }
        }

        bool showProgress;
        public bool ShowProgress
        {
            get { return showProgress; }
            set { if (showProgress == value) return; showProgress = value; OnPropertyChanged(); }
        }

        double progress;
        public double Progress
        {
            get { return progress; }
            // Can be set only through SetProgress, which clamps the value.
            private set { if (progress == value) return; progress = value; OnPropertyChanged(); }
        }

        ICommand buttonCommand;
        public ICommand ButtonCommand
        {
            get { return buttonCommand; }
            set { if (Equals(buttonCommand, value)) return; buttonCommand = value; OnPropertyChanged(); }
        }

        public ICommand CancelCommand { get; }

        #endregion

        protected void SetProgress(double value)
        {
            // Clamps the value into 0..1: 1.4 becomes 1 and -0.2 becomes 0.
            Progress = Math.Max(0, Math.Min(1, value));
        }

        protected void ButtonHandler()
        {
            DispatchClosedEvent(ClosedEvent.ButtonClicked);
        }

        protected void DispatchClosedEvent(ClosedEvent closedEvent)
        {
            Closed?.Invoke(this, closedEvent);
        }
    }
}
