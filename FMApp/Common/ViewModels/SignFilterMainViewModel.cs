/*
 * Edits the search text of a SignFilter, reading and writing the filter's own property so that
 * changes land directly in the object the caller passed in. A null filter is replaced by a new
 * one, and Clear resets the search text to null.
 */
using System;
using Common.Utilities;
using Common.ViewModels;

namespace FMApp.Common.ViewModels
{
    public class SignFilterMainViewModel : ViewModelBase
    {
        public SignFilter SignFilter
        {
            get { return _SignFilter; }
            private set
            {
                // Replacing the filter also announces SearchText, because that property reads from
                // the filter.
                if (Equals(_SignFilter, value))
                    return;

                _SignFilter = value;
                OnPropertyChanged("SearchText");
                OnPropertyChanged("SignFilter");
            }
        }
        private SignFilter _SignFilter;


        public string SearchText
        {
            get
            {
                return SignFilter.SearchText;
            }
            set
            {
                // Ordinal comparison means a change that only alters letter case is still stored
                // and announced.
                if (string.Equals(SearchText, value, StringComparison.Ordinal))
                    return;

                SignFilter.SearchText = value;

                OnPropertyChanged("SearchText");
            }
        }
        
        public SignFilterMainViewModel(SignFilter signFilter)
        {
            this.PageTitle = L.T("Filter");
            this.SignFilter = signFilter != null ? signFilter : new SignFilter();
        }
        public void Clear()
        {
            // Goes through the SearchText setter, so the filter is updated and listeners are
            // notified unless the text was already null.
            SearchText = default(string);
        }
    }
}
