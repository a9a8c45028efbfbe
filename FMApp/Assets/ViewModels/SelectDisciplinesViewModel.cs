/*
 * Keeps the discipline master IDs chosen on a selection page, starting from the caller's list.
 * UpdateSelection adds or removes an ID as an item is toggled. SaveCommand only raises
 * SaveClicked, and the subscriber then reads SelectedDisciplineMasterIDs.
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
    public class SelectDisciplinesViewModel : ViewModelBase
    {
        public event EventHandler SaveClicked;
        public List<int> SelectedDisciplineMasterIDs = new List<int>();

        public SelectDisciplinesViewModel(List<int> currentSelectedDisciplinesMasterIDs)
        {
            // A null or empty list leaves the selection empty. AddRange copies the IDs, so later
            // toggles don't change the caller's list.
            if (currentSelectedDisciplinesMasterIDs?.Count > 0)
                SelectedDisciplineMasterIDs.AddRange(currentSelectedDisciplinesMasterIDs);

            PageTitle = L.T("Select disciplines");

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
        public void UpdateSelection(DisciplineMobile discipline, bool include)
        {
            // Disciplines are matched by MasterID. Adding an ID that is already present or
            // removing one that is absent does nothing.
            if (include && !SelectedDisciplineMasterIDs.Contains(discipline.MasterID))
                SelectedDisciplineMasterIDs.Add(discipline.MasterID);

            if (!include && SelectedDisciplineMasterIDs.Contains(discipline.MasterID))
                SelectedDisciplineMasterIDs.Remove(discipline.MasterID);
        }
    }
}
