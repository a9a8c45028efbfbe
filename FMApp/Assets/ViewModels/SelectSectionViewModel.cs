/*
 * Keeps the sections chosen on a filter page, starting from the caller's list. UpdateSelection
 * adds or removes a section as it is toggled. SaveCommand only raises SaveClicked, and the
 * subscriber reads SelectedSections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using Common.ViewModels;
using System.Windows.Input;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class SelectSectionViewModel : ViewModelBase
    {
        public event EventHandler SaveClicked;
        public List<Section> SelectedSections = new List<Section>();

        public SelectSectionViewModel(List<Section> currentSelectedSections)
        {
            // The caller's list must not be null, since Count is read without a null check. Its
            // items are copied into a new list.
            if (currentSelectedSections.Count > 0)
                SelectedSections.AddRange(currentSelectedSections);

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
        public void UpdateSelection(Section section, bool include)
        {
            // Membership uses List.Contains, that is Section's Equals, so adding a section already
            // present or removing one that is absent does nothing.
            if (include && !SelectedSections.Contains(section))
                SelectedSections.Add(section);

            if (!include && SelectedSections.Contains(section))
                SelectedSections.Remove(section);
        }
    }
}
