/*
 * A popup page that lists the 3D filter sections built by the view model it is given. It re-raises
 * the view model's filter and white-model selections as its own events, with this page as sender,
 * so callers subscribe to the page rather than to the view model.
 */
using System;
using System.Collections.Generic;
using Common.Controls.Form;
using Common.Utilities;
using Common.Views;
using FMApp.Common.ViewModels;
using BIMProxy;

namespace FMApp.Common.Views
{
    class Filter3DPage : TablePopupPage
    {
        Filter3DViewModel ViewModel;
        public event EventHandler<ViewElementFilter> FilterSelected;
        public event EventHandler WhiteModeSelected;

        public Filter3DPage(Filter3DViewModel viewModel)
        {
            this.ViewModel = viewModel;

            ViewModel.FilterSelected += ViewModel_FilterSelected;

            ViewModel.WhiteModelSelected += ViewModel_WhiteModelSelected;

            this.BindingContext = ViewModel;
            AddCloseButton("Cancel", false);
        }

        protected override List<FormSection> GetListItems()
        {
            var viewElementFilterMessage = "";
            // The footer depends on two flags: with no filters and full viewer support it explains
            // both viewers, and without support it says the full viewer is unavailable. When
            // filters exist and the full viewer is supported, it stays empty.
            if (!ViewModel.HasFilters && ViewModel.FreeSupported)
            {
                viewElementFilterMessage = L.T("3d_mode_message", "You can navigate freely in the full viewer, even when you are offline.\n\nThe simple viewer loads faster, but has less functionality and requires an internet connection.");
            }
            else if (!ViewModel.FreeSupported)
            {
                viewElementFilterMessage = L.T("Your device does unfortunately not support the full viewer.");
            }

            TableFooterText = viewElementFilterMessage;
            // The footer text is set before the sections are returned.
            return ViewModel.GetSections();
        }

        void ViewModel_WhiteModelSelected(object sender, EventArgs eventArgs)
        {
            WhiteModeSelected?.Invoke(this, EventArgs.Empty);
        }

        void ViewModel_FilterSelected(object sender, ViewElementFilter viewElementFilter)
        {
            FilterSelected?.Invoke(this, viewElementFilter);
        }
    }
}
