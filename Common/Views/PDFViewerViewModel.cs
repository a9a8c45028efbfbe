/*
 * Carries a fixed document URL and sets the inherited PageTitle from the given title.
 */
using Common.ViewModels;

namespace Common.Views
{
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
