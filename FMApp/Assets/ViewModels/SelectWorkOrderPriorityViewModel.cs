/*
 * Keeps the work order priorities chosen as a filter, starting from the caller's list.
 * UpdateSelection toggles single priorities without creating duplicates. SaveCommand only raises
 * SaveClicked, and the subscriber reads SelectedPriorities.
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
    public class SelectWorkOrderPriorityViewModel : ViewModelBase
    {
        public event EventHandler SaveClicked;
        public List<WorkOrderPriority> SelectedPriorities = new List<WorkOrderPriority>();

        public SelectWorkOrderPriorityViewModel(List<WorkOrderPriority> currentSelectedPriorities)
        {
            // A null list throws here. The priorities are copied, so the caller's list stays as it
            // is.
            if (currentSelectedPriorities.Count > 0)
                SelectedPriorities.AddRange(currentSelectedPriorities);

            PageTitle = L.T("Select priority to filter");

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
        public void UpdateSelection(WorkOrderPriority priority, bool include)
        {
            // Contains uses WorkOrderPriority's Equals. Adding an existing priority or removing an
            // absent one does nothing.
            if (include && !SelectedPriorities.Contains(priority))
                SelectedPriorities.Add(priority);

            if (!include && SelectedPriorities.Contains(priority))
                SelectedPriorities.Remove(priority);
        }
    }
}
