/*
 * Shows the URL of a PDFViewerViewModel in a WebView, with the view model's PageTitle as the page
 * title. A Close item that pops the modal stack is added only when modal is true, and any extra
 * toolbar items follow it.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Utilities;

namespace Common.Views
{
    public class PDFViewerPage : ContentPage
    {
        public PDFViewerPage(PDFViewerViewModel viewModel, bool modal = false, IEnumerable<ToolbarItem> toolbarItems = null)
        {
            BindingContext = viewModel;
            this.SetBinding(TitleProperty, nameof(PDFViewerViewModel.PageTitle));
            // The source is assigned once from the view model, not bound.
            Content = new WebView { Source = viewModel.Url, VerticalOptions = LayoutOptions.FillAndExpand };

            if (modal)
                ToolbarItems.Add(new ToolbarItem { Text = L.T("Close"), Order = ToolbarItemOrder.Primary, Command = new Command(() => Navigation.PopModalAsync()) });
            foreach (var item in toolbarItems ?? Enumerable.Empty<ToolbarItem>())
                ToolbarItems.Add(item);
        }
    }
}
