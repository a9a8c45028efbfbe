/*
 * Xamarin.Forms code-behind for an outbox page that creates its own PMOutboxViewModel as binding
 * context, forwards search-bar text to it, and disposes it on back press.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FMApp.PreventiveMaintenance.ViewModels;


namespace FMApp.PreventiveMaintenance.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PMOutboxPage : ContentPage
    {
        public PMOutboxViewModel ViewModel;

        public PMOutboxPage()
        {
            ViewModel = new PMOutboxViewModel();
            // Assigned before InitializeComponent so XAML bindings find the view model when
            // created.
            BindingContext = ViewModel;
            InitializeComponent();
        }

        void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            ViewModel.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar).Unfocus();
        }

        protected override bool OnBackButtonPressed()
        {
            // Only the back button disposes the view model here.
            ViewModel.Dispose();
            return base.OnBackButtonPressed();
        }
    }
}
