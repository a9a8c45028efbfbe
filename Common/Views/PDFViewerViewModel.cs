using Common.ViewModels;

namespace Common.Views
{
    /// <summary>A PDF document to show: where it is and its title.</summary>
    public class PDFViewerViewModel : ViewModelBase
    {
        public PDFViewerViewModel(string url, string title)
        {
            Url = url;
            PageTitle = title;
        }

        public string Url { get; }
    }
}
