/*
 * Edits a set of repetition day numbers. The caller's list is copied into SelectedDays, and
 * UpdateSelection adds or removes a day without creating duplicates. SaveCommand only raises
 * SaveClicked, leaving the caller to read SelectedDays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FM.Service;
using Xamarin.Forms;
using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class SelectRepetitionDaysViewModel : ViewModelBase
    {
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if(Equals(_SaveCommand, value))
                    return;

                _SaveCommand = value;
                OnPropertyChanged("SaveCommand");
            }
        }
        private ICommand _SaveCommand;

        public event EventHandler SaveClicked = null;

        public List<int> SelectedDays = new List<int>();

        public SelectRepetitionDaysViewModel( List<int> SelectedDays )
        {
            // The incoming list is copied, so selection changes never alter the caller's list. A
            // null list gives an empty selection.
            if (SelectedDays != null)
                this.SelectedDays.AddRange(SelectedDays);
            this.PageTitle = L.T("Select days");
            this.SaveCommand = new Command(x => 
            {
                if (SaveClicked != null)
                    SaveClicked(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Adding a day already present, or removing one that is absent, has no effect.
        /// </summary>
        public void UpdateSelection(int day, bool include)
        {
            if (include)
            {
                if (!SelectedDays.Contains(day))
                    SelectedDays.Add(day);
            }

            if (!include)
            {
                if (SelectedDays.Contains(day))
                    SelectedDays.Remove(day);
            }
        }
    }
}
