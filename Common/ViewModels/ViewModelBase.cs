/*
 * Base view model that raises PropertyChanged for its bindable state: the busy and pull-to-refresh
 * flags, the page title, the refresh commands and the empty-state texts. The UpdateNoData
 * overloads combine a loading or cache state with the NoData flag, which the caller sets first, to
 * produce ShowNoData and its texts. Subclasses hook in through OnIsBusyChanged, DisposeViewModel
 * and OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Common.Caching;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public INavigation Navigation { get; set; }

        #region Properties

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value) return;
                isBusy = value;
                // Changing IsBusy also announces ShowActivityIndicator again and then calls
                // OnIsBusyChanged, so derived values that read IsBusy can refresh.
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowActivityIndicator));
                OnIsBusyChanged();
            }
        }

        bool isPullingToRefresh;
        public bool IsPullingToRefresh
        {
            get { return isPullingToRefresh; }
            set
            {
                if (isPullingToRefresh == value) return;
                isPullingToRefresh = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowActivityIndicator));
            }
        }

        // A pull-to-refresh shows its own activity indicator
        public bool ShowActivityIndicator => IsBusy && !IsPullingToRefresh;

        string pageTitle;
        public virtual string PageTitle
        {
            get { return pageTitle; }
            set
            {
                if (pageTitle == value) return;
                pageTitle = value;
                OnPropertyChanged();
            }
        }

        bool noData;
        public bool NoData
        {
            get { return noData; }
            set
            {
                if (noData == value) return;
                noData = value;
                OnPropertyChanged();
            }
        }

        bool showNoData;
        public bool ShowNoData
        {
            get { return showNoData; }
            set
            {
                if (showNoData == value) return;
                showNoData = value;
                OnPropertyChanged();
            }
        }

        string noDataText;
        public string NoDataText
        {
            get { return noDataText; }
            set
            {
                if (noDataText == value) return;
                noDataText = value;
                OnPropertyChanged();
            }
        }

        string noDataDetail;
        public string NoDataDetail
        {
            get { return noDataDetail; }
            set
            {
                if (noDataDetail == value) return;
                noDataDetail = value;
                OnPropertyChanged();
            }
        }

        ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set
            {
                if (Equals(refreshCommand, value)) return;
                refreshCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand pullToRefreshCommand;
        public ICommand PullToRefreshCommand
        {
            get { return pullToRefreshCommand; }
            set
            {
                if (Equals(pullToRefreshCommand, value)) return;
                pullToRefreshCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Status

        protected void SetStatusChanged()
        {
            // Shows the empty state only when there is no data and nothing is loading.
            ShowNoData = NoData && !IsBusy;
        }

        /// <summary>
        /// Unlike SetStatusChanged, these overloads ignore IsBusy; only the loading argument hides
        /// the empty state.
        /// </summary>
        protected void UpdateNoData(bool failed, bool loading, string noDataMessage, string noDataDetail = "", bool setMessageAndIconAndShowStateInCell = false)
        {
            if (!loading)
            {
                // A finished load also ends any pull-to-refresh spinner.
                IsPullingToRefresh = false;
            }
            SetNoDataState(failed, loading, noDataMessage, noDataDetail, setMessageAndIconAndShowStateInCell);
        }

        protected void UpdateNoData(ProgramCacheBase cache, bool showLoading = false, string noDataMessage = null, string noDataDetail = "", bool setMessageAndIconAndShowStateInCell = false)
        {
            // Busy follows the cache's Updating flag. The empty state is hidden during an update
            // only when showLoading is true.
            IsBusy = cache.Updating;
            if (!cache.Updating)
            {
                IsPullingToRefresh = false;
            }
            SetNoDataState(cache.UpdateFailed, showLoading && cache.Updating, noDataMessage, noDataDetail, setMessageAndIconAndShowStateInCell);
        }

        protected void UpdateNoData(ProgramCacheBase cache, bool showLoading, string dataName)
        {
            // dataName is passed on as the empty-state message, with no detail text.
            UpdateNoData(cache, showLoading, dataName, "");
        }

        /// <summary>
        /// Expects NoData to be set already, because NoData decides whether the empty state shows
        /// in both the failed and the normal case.
        /// </summary>
        void SetNoDataState(bool failed, bool loading, string noDataMessage, string noDataDetail, bool setMessageWithData)
        {
            if (loading)
            {
                ShowNoData = false;
            }
            else if (failed)
            {
                // With setMessageWithData, the error text is set even when data exists. For
                // example, NoData false with failed true sets the error text but leaves ShowNoData
                // false.
                if (NoData || setMessageWithData)
                {
                    NoDataText = CalbedexUtil.GetErrorText();
                    NoDataDetail = "";
                }
                ShowNoData = NoData;
            }
            else
            {
                if (NoData)
                {
                    // The texts are replaced only when there is no data; otherwise the last texts
                    // stay.
                    NoDataText = noDataMessage;
                    NoDataDetail = noDataDetail;
                }
                ShowNoData = NoData;
            }
        }

        #endregion

        protected virtual void OnIsBusyChanged()
        {
        }

        public virtual void DisposeViewModel()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so setters can call this with
            // no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
