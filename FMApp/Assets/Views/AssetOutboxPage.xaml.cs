/*
 * Lists queued asset actions. The view model is the binding context, search box text drives
 * PerformSearch, and the view model is disposed when the back button is pressed.
 */
using System;
using FMApp.Assets.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetOutboxPage : ContentPage
    {
        readonly AssetOutboxViewModel ViewModel;

        public AssetOutboxPage()
        {
            ViewModel = new AssetOutboxViewModel();
            // Set before InitializeComponent, so the XAML bindings resolve against the view model
            // from the start.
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
            // Disposal happens only on the back button. Other ways of leaving the page don't reach
            // this call.
            ViewModel.DisposeViewModel();
            return base.OnBackButtonPressed();
        }
    }
}
