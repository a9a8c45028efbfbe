/*
 * A Xamarin.Forms page that lists topics for a QR object or a placement, filters them as the user
 * types and lets the placement be changed through an embedded placement control. Each constructor
 * builds a SelectTopicViewModel in its own way and then calls Init, which wires the view model,
 * the XAML and the placement control together. Tapping a selectable topic does one of two things,
 * depending on IsBeforeReportingPage. It either pushes an EditTicketPage and passes this page's
 * info and send-completed handlers on to it, or it raises PlacementChanged and then TopicSelected
 * for the caller to handle.
 */
using Common.Extensions;
using Common.Utilities;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Controls.PlacementControl;
using FM.PreventiveMaintenance.Views;
using FM.Service;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTopicPage : ContentPage
    {
        #region Events

        /// <summary>
        /// Raised only when the page was created with isBeforeReportingPage set to false; otherwise
        /// selecting a topic opens the ticket editor instead.
        /// </summary>
        public event EventHandler<SelectableTopicMobile> TopicSelected;
        public event EventHandler<Placement> PlacementChanged;
        public event EventHandler<QRObject> OnInfoClicked;
        public event EventHandler<EditTicketViewModel> OnSendCompleted;

        #endregion

        #region Constructors

        public SelectTopicPage(QRObject qrObject, bool isBeforeReportingPage = true)
        {
            // This overload has no building, so the view model receives null for it.
            ViewModel = new SelectTopicViewModel(qrObject, null, isBeforeReportingPage);
            Init();
        }

        public SelectTopicPage(QRObject qrObject, Building building, bool isBeforeReportingPage = true)
        {
            ViewModel = new SelectTopicViewModel(qrObject, building, isBeforeReportingPage);
            Init();
        }

        public SelectTopicPage(Placement placement, bool isBeforeReportingPage = true)
        {
            ViewModel = new SelectTopicViewModel(placement, isBeforeReportingPage);
            Init();
        }

        /// <summary>
        /// Method that is called from the other Constructor overloads, to initialize the control.
        /// </summary>
        private void Init()
        {
            // Init relies on ViewModel already being assigned by the calling constructor.
            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
            // The binding context is set before InitializeComponent so the XAML bindings resolve
            // against the view model as soon as they are created.
            BindingContext = ViewModel;
            ViewModel.InfoButtonClickHandler += InfoButtonClicked;
            ViewModel.HistoryButtonClickHandler += HistoryButtonClicked;

            InitializeComponent();

            // PlacementView exists only after InitializeComponent, so these calls must come after
            // it.
            PlacementView.SetPlacement(ViewModel.Placement);
            PlacementView.PlacementChanged += OnPlacementChanged;
        }

        #endregion

        protected SelectTopicViewModel ViewModel;

        /// <summary>
        /// Updates the control and the view model, but raises no PlacementChanged event to
        /// subscribers of this page.
        /// </summary>
        public void SetPlacement(Placement placement)
        {
            PlacementView.SetPlacement(placement);
            ViewModel.PlacementChanged(placement);
        }
        private void InfoButtonClicked(object sender, EventArgs eventArgs)
        {
            OnInfoClicked?.Invoke(this, ViewModel.QrObject);
        }

        private void HistoryButtonClicked(object sender, EventArgs eventArgs)
        {
            // History is only opened when the internet is reachable; otherwise an alert is shown
            // and nothing is pushed.
            if (global::Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                Navigation.PushAsyncFixed(new HistoryPage(ViewModel.QrObject));
            }
            else
            {
                DisplayAlert(L.T("No internet connection"), L.T("The server could not be reached. Check your internet connection and try again."), L.T("Close"));
            }
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            // Runs on every text change, so the list is filtered as the user types.
            ViewModel.PerformSearch(args.NewTextValue);
        }

        private void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var selectableTopic = e.SelectedItem as SelectableTopicMobile;
                if (!selectableTopic.IsSelectable)
                {
                    // Clearing the selection undoes the highlight on a non-selectable row and lets
                    // that row be tapped again.
                    ItemsListView.SelectedItem = null;
                    return;
                }
                var topic = selectableTopic.Topic;
                if (ViewModel.IsBeforeReportingPage)
                {

                    EditTicketPage editPage = null;

                    // A QR object takes precedence; the placement is used only when no QR object
                    // is set.
                    if (ViewModel.Placement != null && ViewModel.QrObject == null)
                    {
                        editPage = new EditTicketPage(ViewModel.Placement, topic); 
                    }
                    else if (ViewModel.QrObject != null)
                    {
                        editPage = new EditTicketPage(ViewModel.QrObject, topic);
                    }
                    else
                    {
                        if (ViewModel.Placement.SelectedGpsPosition != null)
                        {
                            throw new Exception("Why?!");
                        }
                        else if (ViewModel.Placement.SelectedLot != null)
                        {
                            throw new Exception("Why?!");
                        }
                    }
                    if (editPage != null)
                    {
                        // These add the handlers this page's events hold at this moment, so
                        // subscribers added to this page later do not reach this edit page.
                        editPage.OnInfoClicked += OnInfoClicked;
                        editPage.OnSendCompleted += OnSendCompleted;
                        await Navigation.PushAsyncFixed(editPage);
                    }
                }
                else
                {
                    // The placement is raised before the topic, so listeners already know the
                    // placement when TopicSelected arrives.
                    this.PlacementChanged?.Invoke(this, ViewModel.Placement);
                    this.TopicSelected?.Invoke(this, e.SelectedItem as SelectableTopicMobile);
                }
            }
        }

        private async void OnPlacementChanged(object sender, Placement placement)
        {
            // The view model is updated first so that the placement passed on reflects its state
            // after the change.
            ViewModel.PlacementChanged(placement);
            this.PlacementChanged?.Invoke(this, ViewModel.Placement);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ItemsListView != null)
            {
                // ItemSelected fires only when the selection changes, so clearing it on return
                // lets the same topic be chosen again.
                ItemsListView.SelectedItem = null;
            }
        }
    }
}
