/*
 * Keeps the work order statuses chosen as a filter, starting from the caller's list.
 * UpdateSelection adds or removes one status at a time. SaveCommand only raises SaveClicked, and
 * the subscriber reads SelectedStatuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using Common.ViewModels;
using System.Windows.Input;
using FM;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class SelectWorkOrderStatusViewModel : ViewModelBase
    {
        public event EventHandler SaveClicked;
        public List<WorkOrderStatusEnum> SelectedStatuses = new List<WorkOrderStatusEnum>();

        public SelectWorkOrderStatusViewModel(List<WorkOrderStatusEnum> currentSelectedStatuses)
        {
            // A null list throws here. The values are copied into the view model's own list.
            if (currentSelectedStatuses.Count > 0)
                SelectedStatuses.AddRange(currentSelectedStatuses);

            PageTitle = L.T("Select statuses to filter");

            SaveCommand = new Command(x =>
            {
                SaveClicked?.Invoke(this, EventArgs.Empty);
            });
        }

        ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                // Assigning the same command again does nothing and raises no change notification.
                if (object.Equals(_saveCommand, value)) return;
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }
        public void UpdateSelection(WorkOrderStatusEnum status, bool include)
        {
            // Enum values compare by value. A repeated add or a removal of an absent status does
            // nothing.
            if (include && !SelectedStatuses.Contains(status))
                SelectedStatuses.Add(status);

            if (!include && SelectedStatuses.Contains(status))
                SelectedStatuses.Remove(status);
        }
    }
}
