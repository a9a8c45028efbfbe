/*
 * Base view model for a report screen. It exposes bindable commands and flags, and it reaches the
 * UI only by raising events such as NavigateToPageRequested, PopPopupPageRequested and
 * DisplayAlertRequested, so nothing navigates unless the hosting view handles them. Subclasses
 * supply LoadReport, UpdateBusy, Actions, ShowEdit and GetPDFReportURL. Update runs LoadReport and
 * then UpdateBusy, and both pull-to-refresh and the refresh command go through it.
 * DispatchReportReady stores a loaded report in Report and announces it. Tapping a GPS line opens
 * a location page; tapping a link opens it, and a PDF link is first downloaded into the local
 * cache and then shown in a viewer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using RalsaRo.Geometry2D;
using RalsaRo.Util;
using DaluxID.ClientLib;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.Views;
using FM.Service;
using FMApp.DependencyServices;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using SimpleHttpClient = RalsaRo.Util.SimpleHttpClient;

namespace FM.Common.ViewModels
{
    public abstract class FMReportViewModelBase : ViewModelBase
    {
        public abstract bool ShowEdit { get; }

        public abstract string[] Actions { get; }

        /// <summary>
        /// Each user action is raised as an event rather than handled here; the commands built in
        /// the constructor only raise these events.
        /// </summary>
        public event EventHandler QrStopClicked;

        public event EventHandler PopPageRequested;

        public event EventHandler PopPopupPageRequested;

        public event EventHandler EditClicked;

        public event EventHandler<ViewReport> ReportReady;

        public event EventHandler ReplyClicked;

        public event EventHandler ContactIncludedChanged;

        public event EventHandler<Page> NavigateToPageRequested;

        public event EventHandler<PopupPage> NavigateToPopupRequested;

        public event EventHandler<Page> NavigateToPageModalRequested;

        public event EventHandler<string> DisplayAlertRequested;

        private ICommand _DownloadCommand;

        public ICommand DownloadCommand
        {
            get { return _DownloadCommand; }
            private set
            {
                if (Equals(_DownloadCommand, value))
                {
                    return;
                }

                _DownloadCommand = value;
                OnPropertyChanged(nameof(DownloadCommand));
            }
        }

        private ICommand _ReplyCommand;

        public ICommand ReplyCommand
        {
            get { return _ReplyCommand; }
            private set
            {
                if (Equals(_ReplyCommand, value))
                {
                    return;
                }

                _ReplyCommand = value;
                OnPropertyChanged(nameof(ReplyCommand));
            }
        }

        private ICommand _ContactCommand;

        public ICommand ContactCommand
        {
            get { return _ContactCommand; }
            set
            {
                if (Equals(_ContactCommand, value))
                {
                    return;
                }

                _ContactCommand = value;
                OnPropertyChanged(nameof(ContactCommand));
            }
        }

        private ICommand _EditCommand;

        public ICommand EditCommand
        {
            get { return _EditCommand; }
            set
            {
                if (Equals(_EditCommand, value))
                {
                    return;
                }

                _EditCommand = value;
                OnPropertyChanged(nameof(EditCommand));
            }
        }

        private ICommand _QrStopCommand;

        public ICommand QrStopCommand
        {
            get { return _QrStopCommand; }
            set
            {
                if (Equals(_QrStopCommand, value))
                {
                    return;
                }

                _QrStopCommand = value;
                OnPropertyChanged(nameof(QrStopCommand));
            }
        }

        private bool _IsContactIncluded;

        public bool IsContactIncluded
        {
            get { return _IsContactIncluded; }
            set
            {
                if (_IsContactIncluded == value)
                {
                    return;
                }

                // ContactIncludedChanged fires after PropertyChanged, and only when the value
                // really changes, so assigning the same value twice fires nothing.
                _IsContactIncluded = value;
                OnPropertyChanged(nameof(IsContactIncluded));
                ContactIncludedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool _HasOutboxItem;

        public bool HasOutboxItem
        {
            get { return _HasOutboxItem; }
            set
            {
                if (_HasOutboxItem == value)
                {
                    return;
                }

                _HasOutboxItem = value;
                OnPropertyChanged(nameof(HasOutboxItem));
            }
        }

        private bool _HasTimerStarted;

        public bool HasTimerStarted
        {
            get { return _HasTimerStarted; }
            set
            {
                if (_HasTimerStarted == value)
                {
                    return;
                }

                _HasTimerStarted = value;
                OnPropertyChanged(nameof(HasTimerStarted));
            }
        }

        /// <summary>
        /// Starts as zero elapsed time in hours:minutes:seconds; the setter compares ordinally, so
        /// only a different string raises PropertyChanged.
        /// </summary>
        private string _CurrentTimer = "00:00:00";

        public string CurrentTimer
        {
            get { return _CurrentTimer; }
            set
            {
                if (string.Equals(_CurrentTimer, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CurrentTimer = value;
                OnPropertyChanged(nameof(CurrentTimer));
            }
        }

        private bool _ShowReplyButton;

        public bool ShowReplyButton
        {
            get { return _ShowReplyButton; }
            set
            {
                if (_ShowReplyButton == value)
                {
                    return;
                }

                _ShowReplyButton = value;
                OnPropertyChanged(nameof(ShowReplyButton));
            }
        }

        private string _Message;

        public string Message
        {
            get { return _Message; }
            set
            {
                if (string.Equals(_Message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// WorkOrder, MasterID and Report are public fields, not properties: assigning them raises
        /// no PropertyChanged, so bindings do not see their changes.
        /// </summary>
        public WorkOrderCompactItem WorkOrder;

        public int MasterID;

        public ViewReport Report;

        protected FMReportViewModelBase()
        {
            // PullToRefresh also sets IsPullingToRefresh, while RefreshCommand calls Update
            // directly; both load with loadFromCache false.
            this.PullToRefreshCommand = new ClickCommand(PullToRefresh);
            this.RefreshCommand = new ClickCommand(delegate { Update(); });
            ReplyCommand = new ClickCommand(() => { ReplyClicked?.Invoke(this, EventArgs.Empty); });
            EditCommand = new ClickCommand(() => { EditClicked?.Invoke(this, EventArgs.Empty); });
            QrStopCommand = new ClickCommand(() => { QrStopClicked?.Invoke(this, EventArgs.Empty); });
            // Message is set here to the outbox notice, and nothing in this class reassigns it.
            Message = L.T("The work order has an update in the outbox.");
        }

        /// <summary>
        /// Returns an empty Page unless a subclass overrides it.
        /// </summary>
        public virtual Page GetDrawingPage(BimSelection selection, Mode mode)
        {
            return new Page();
        }

        /// <summary>
        /// Does nothing by default, and the returned task completes at once.
        /// </summary>
        public virtual async Task PerformAction(Page page, string action)
        {

        }

        /// <summary>
        /// As an async void method, callers cannot await it, and the download goes on after it
        /// returns. Only GPS and Url lines react; any other LineType falls through the switch and
        /// does nothing.
        /// </summary>
        public virtual async void LineTapped(FMReportLine line)
        {
            Page page = null;

            switch (line.LineType)
            {
                case ReportLineTypeEnum.GPS:
                    // LinkValue holds two invariant-culture numbers separated by a semicolon; for
                    // example "55.5;12.25" parses to Double2(55.5, 12.25).
                    var valuesSplit = line.LinkValue.Split(';');
                    var position = new Double2(double.Parse(valuesSplit[0], CultureInfo.InvariantCulture),
                        double.Parse(valuesSplit[1], CultureInfo.InvariantCulture));

                    page = new SelectLocationPage(
                        new SelectLocationPageSettings(SelectLocationType.LotAndGPS, LocationContext.FM), 0,
                        position, false, true);
                    NavigateToPage(page);
                    break;
                case ReportLineTypeEnum.Url:
                    // urlClicked blocks a second tap while a link is being handled; each branch
                    // below clears it again once the link has opened or failed.
                    if (!string.IsNullOrWhiteSpace(line.LinkValue) && !urlClicked)
                    {
                        urlClicked = true;
                        if (!line.LinkValue.StartsWith("http"))
                        {
                            line.LinkValue = "http://" + line.LinkValue;
                        }

                        var url = line.LinkValue;
                        // The PDF choice tests the line's Value, not its LinkValue, so a link
                        // counts as a PDF when Value contains ".pdf".
                        if (line.Value.Contains(".pdf"))
                        {
                            // A busy popup covers the download; both download callbacks close it
                            // through PopPopupPage rather than through this popup view model.
                            var activityPopupViewModel = new GenericLoadingActivityPopupViewModel();

                            NavigateToPopup(
                                new ActivityPopupPage(activityPopupViewModel, true));

                            await new SimpleHttpClient().DownloadStreamAsync(url.HTTPSify(),
                                stream =>
                                {
                                    try
                                    {
                                        PopPopupPage();
                                        // Stream.Null is treated as the file-unavailable signal,
                                        // so no empty file is written.
                                        if (stream == Stream.Null)
                                        {
                                            DisplayAlertRequested?.Invoke(this, L.T("File unavailable"));
                                            urlClicked = false;
                                            return;
                                        }

                                        string path;
                                        // The file is stored at the cache path for this URL, with
                                        // ".pdf" appended when the path lacks it; for example, a
                                        // path ending in "abc" becomes "abc.pdf".
                                        path = DataCache.Instance.GetLocalFilePath(url);
                                        path = path.Contains(".pdf") ? path : path + ".pdf";
                                        DependencyServiceFactory.FileSystem.WriteStream(path, stream);
                                        // The viewer page is built and pushed on the main thread,
                                        // and urlClicked is cleared there, so a new tap is
                                        // accepted once navigation is queued.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            var pdfpVM = new PDFViewerViewModel(path, line.Value);
                                            page = new PDFViewerPage(pdfpVM, false);
                                            urlClicked = false;
                                            NavigateToPage(page);
                                        });
                                    }
                                    catch
                                    {
                                        // Any exception while writing or preparing the file ends
                                        // with the same alert and re-enables taps.
                                        urlClicked = false;
                                        DisplayAlertRequested?.Invoke(this, L.T("File unavailable"));
                                    }
                                },
                                e =>
                                {
                                    // This is the download-failure callback: it closes the busy
                                    // popup, re-enables taps and shows the same alert as for an
                                    // unavailable file.
                                    PopPopupPage();
                                    urlClicked = false;
                                    DisplayAlertRequested?.Invoke(this, L.T("File unavailable"));
                                });
                        }
                        else
                        {
                            // Links that are not PDFs are opened by the platform with the URL
                            // built above; nothing is downloaded, so the guard is released
                            // straight away.
                            Device.OpenUri(new Uri(url));
                            urlClicked = false;
                        }
                    }

                    break;
            }
        }

        protected virtual void RefreshOnAsset(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tap guard for the Url case of LineTapped; it is true from the moment a link is accepted
        /// until its handling ends.
        /// </summary>
        private bool urlClicked;

        /// <summary>
        /// Report is assigned before ReportReady fires, so handlers that read Report see the new
        /// report.
        /// </summary>
        public void DispatchReportReady(ViewReport report)
        {
            Report = report;
            ReportReady?.Invoke(this, report);
        }

        private void PullToRefresh()
        {
            IsPullingToRefresh = true;
            Update();
        }

        protected abstract void LoadReport(bool loadFromCache = false);

        protected abstract void UpdateBusy();

        /// <summary>
        /// LoadReport runs first and UpdateBusy second, so UpdateBusy sees whatever state
        /// LoadReport has set by the time it returns.
        /// </summary>
        public void Update(bool loadFromCache = false)
        {
            LoadReport(loadFromCache);
            UpdateBusy();
        }

        /// <summary>
        /// The navigation helpers only raise events that carry the target page; with no subscriber
        /// they do nothing.
        /// </summary>
        public void NavigateToPage(Page page)
        {
            NavigateToPageRequested?.Invoke(this, page);
        }

        public void NavigateToPageModal(Page page)
        {
            NavigateToPageModalRequested?.Invoke(this, page);
        }

        public void NavigateToPopup(PopupPage page)
        {
            NavigateToPopupRequested?.Invoke(this, page);
        }

        /// <summary>
        /// Pop requests pass null as their event argument.
        /// </summary>
        public void PopPage()
        {
            PopPageRequested?.Invoke(this, null);
        }

        public void PopPopupPage()
        {
            PopPopupPageRequested?.Invoke(this, null);
        }

        private bool _IsModal;

        public bool IsModal
        {
            get { return _IsModal; }
            set
            {
                if (_IsModal == value)
                {
                    return;
                }

                _IsModal = value;
                OnPropertyChanged(nameof(IsModal));
            }
        }

        /// <summary>
        /// Subclasses pass a string to completed on success or a string to failed on failure.
        /// </summary>
        public abstract void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed);
    }
}
