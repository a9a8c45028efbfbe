/*
 * Exposes the QR scanner page's torch and close buttons as commands. These commands only raise
 * TorchClicked and CloseClicked and leave the actual handling to whatever subscribes to those
 * events.
 */
using System;
using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class QrModuleViewModel : ViewModelBase
    {
        private ICommand _TorchClickedCommand;
        private ICommand _CloseClickedCommand;

        public event EventHandler TorchClicked;
        public event EventHandler CloseClicked;
        

        public ICommand TorchClickedCommand
        {
            get { return _TorchClickedCommand; }
            private set
            {
                if (Equals(_TorchClickedCommand, value))
                {
                    return;
                }

                _TorchClickedCommand = value;
                OnPropertyChanged(nameof(TorchClickedCommand));
            }
        }

        public ICommand CloseClickedCommand
        {
            get { return _CloseClickedCommand; }
            private set
            {
                if (Equals(_CloseClickedCommand, value))
                {
                    return;
                }

                _CloseClickedCommand = value;
                OnPropertyChanged(nameof(CloseClickedCommand));
            }
        }

        public QrModuleViewModel()
        {
            PageTitle = L.T("Scan QR code");

            // The event is read when the command runs, so handlers attached after construction are
            // still reached. With no subscriber, the tap does nothing.
            TorchClickedCommand = new Command(() => { TorchClicked?.Invoke(this, EventArgs.Empty); });

            CloseClickedCommand = new Command(() => { CloseClicked?.Invoke(this, EventArgs.Empty); });
        }
    }
}
