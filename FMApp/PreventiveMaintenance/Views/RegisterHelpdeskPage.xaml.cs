/*
 * Builds a helpdesk registration form that edits a RegisterHelpdeskViewModel created from the
 * passed HelpdeskObjectInfo and set as the binding context. The constructor subscribes to the view
 * model's send and missing-fields events, loads the XAML, then fills the form with topic,
 * placement, description and photo entries. Choosing a topic pushes a selection page, and the
 * picked ID is resolved through TopicCache into the view model. When the view model signals a
 * send, the page closes itself either modally or from the navigation stack, depending on showBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using FM.Common.Helpers;
using FM.Common.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.ViewModels;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public partial class RegisterHelpdeskPage : ContentPage
    {
        RegisterHelpdeskViewModel ViewModel;
        /// <summary>
        /// True when the page is shown modally. It chooses between PopModalAsyncFixed and
        /// PopAsyncFixed, and on iOS adds a Cancel toolbar item.
        /// </summary>
        bool showBack;
        LayerFieldFormViewHelper FormViewHelper;

        public RegisterHelpdeskPage(HelpdeskObjectInfo helpdeskInfo, bool showBack = false)
        {
            // Stored first because Send_Clicked reads it later to pick the matching pop call.
            this.showBack = showBack;

            ViewModel = new RegisterHelpdeskViewModel(helpdeskInfo);
            BindingContext = ViewModel;
            ViewModel.SendHandler += Send_Clicked;
            ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;

            // Must run before SetupUI, which uses SendButton and EditView from the XAML.
            InitializeComponent();
            SetupUI();

            // Temp-directory cleanup runs on a background task that is not awaited, so building
            // the page does not wait for it.
            Task.Factory.StartNew(() =>
            {
                DocumentFileUtilities.CleanUpDocumentFileTempDirectory();
            });

            // Setup back button for modal
            if (showBack)
            {
                NavigationPage.SetBackButtonTitle(this, L.T("Back"));
                if (Device.RuntimePlatform == Device.iOS)
                {
                    SendButton.Icon = null;

                    // On iOS the modal gets a left-side Cancel item that dismisses the modal
                    // without sending.
                    var cancel = new ToolbarItem
                    {
                        Text = L.T("Cancel"),
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command(x =>
                        {
                            Navigation.PopModalAsyncFixed();
                        })
                    };
                    cancel.SetIsLeftBarButton(true);
                    ToolbarItems.Add(cancel);
                }
            }
        }

        void SetupUI()
        {
            if (Device.OS == TargetPlatform.iOS)
                SendButton.Icon = null;

            // Sections appear in list order: the registration fields first, then the photo entry.
            List<FormSection> sections = new List<FormSection>();

            // Registration
            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, nameof(ViewModel.TopicName), null, null)
                    {
                        // Tapping this entry opens the topic picker through TopicClicked instead
                        // of editing text.
                        Label = L.T("Topic"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = TopicClicked
                    },
                    new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.PlacementDescription), "")
                    {
                        Label = L.T("Placement description"),
                        MinimumLines = 1
                    },
                    new TextMultiLineFormEntry(ViewModel, nameof(ViewModel.Description), "")
                    {
                        Label = L.T("Description"),
                        MinimumLines = 2
                    }
                }
            });

            sections.Add(new FormSection
            {
                Children = new List<FormEntry>
                {
                    new PhotoFormEntry(this, ViewModel, nameof(ViewModel.Photos))
                }
            });

            EditView.Items = sections;
        }

        void TopicClicked()
        {
            // Lists every available topic with its MasterId as the item ID, checks the one
            // matching the current HelpDesk topic, and sorts by name.
            var page = new SelectItemPage(
                L.T("Select topic"),
                    ViewModel.AvailableTopics.Select(x => new ListItem
                    {
                        Name = x.Name,
                        ID = x.MasterId,
                        Checked = ViewModel.HelpDesk.TopicMasterId == x.MasterId
                    }).OrderBy(x => x.Name).ToList());
            // Detached again in TopicSelected, so only the first selection is handled.
            page.ItemSelected += TopicSelected;
            Navigation.PushAsyncFixed(page);
        }

        void TopicSelected(object sender, ListItem e)
        {
            (sender as SelectItemPage).ItemSelected -= TopicSelected;
            // The selected ListItem's ID is the topic's MasterId, which is looked up in the cache
            // before the picker is popped.
            ViewModel.Topic = TopicCache.Instance.GetTopic(e.ID);
            Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// Invoked through the view model's SendHandler. It leaves the page the same way it was
        /// opened.
        /// </summary>
        void Send_Clicked(object sender, EventArgs e)
        {
            if (showBack)
            {
                Navigation.PopModalAsyncFixed();
            }
            else
            {
                Navigation.PopAsyncFixed();
            }
        }

        void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
        {
            // The translated heading is followed by the field names joined with commas. For
            // example, ["Topic", "Description"] gives the heading, ":", two line breaks, then
            // "Topic, Description".
            var message = Language.Translate("The following fields are required") + ":\n\n" +
                             string.Join(", ", missingFields);

            DisplayAlert(Language.Translate("Missing fields"), message, Language.Translate("OK"));
        }
    }
}
