/*
 * Holds one contact person for a popup and a cancel command that only invokes OnCancelPressed, so
 * the view decides how to close.
 */
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Service;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Views
{
    public class ContactPopupViewModel : ViewModelBase
    {
        public MobileContactPerson contactPerson;
        private ICommand cancelCommand;

        public ICommand CancelCommand
        {
            get => cancelCommand;
            private set
            {
                if (Equals(cancelCommand, value)) return;
                cancelCommand = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This is a public delegate field, not an event, so assigning it with = replaces any
        /// earlier handler; the command passes null args.
        /// </summary>
        public EventHandler OnCancelPressed;

        public ContactPopupViewModel(MobileContactPerson contactFromWorkOrder)
        {
            this.contactPerson = contactFromWorkOrder;

            CancelCommand = new Command(() => OnCancelPressed?.Invoke(this, null));
        }
    }
}
