/*
 * Code-behind for a page that creates or edits a helpdesk ticket. Each constructor builds an
 * EditTicketViewModel from a different starting point and then calls Init. Init connects the view
 * model's events to page handlers, builds the toolbar items and the form, and may open topic
 * selection at once. Topic and placement choices come back through SelectTopicPage events, which
 * update the view model and rebuild the form, adding layer-field sections once a topic is
 * selected. Sending notifies OnSendCompleted listeners and, outside help-desk mode, also queues an
 * Edit TicketAction in the outbox. Deleting queues a Delete action after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Converters;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Controls.PlacementControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormView = Common.Controls.Form.FormView;
using FM.Common.Controls;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using Color = Xamarin.Forms.Color;
using FM.PreventiveMaintenance.Views;
using Common.Caching.Synchronization;
using Common.Extensions;
using CarouselView.FormsPlugin.Abstractions;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTicketPage
	{
	    /// <summary>
	    /// Set by every constructor before Init runs, and Init reads it at once, so it must be
	    /// non-null by then.
	    /// </summary>
	    public EditTicketViewModel ViewModel;
	    public event EventHandler<QRObject> OnInfoClicked;
	    public event EventHandler<EditTicketViewModel> OnSendCompleted;
	    public event EventHandler DeleteCompleted;
	    /// <summary>
	    /// Created in Init over the ticket's LayerData list, which Init first replaces with an
	    /// empty list when it is null.
	    /// </summary>
	    LayerFieldFormViewHelper FormViewHelper;

	    ToolbarItem sendButton, deleteButton;

	    /// <summary>
	    /// The setter raises OnPropertyChanged only when the new item differs by Equals, so
	    /// assigning the same item again notifies no one.
	    /// </summary>
	    public ToolbarItem SendButton
	    {
	        get => sendButton;
	        set
	        {
	            if (Equals(sendButton, value))
	            {
	                return;
	            }
	            sendButton = value;
	            OnPropertyChanged();
	        }
	    }

	    public ToolbarItem DeleteButton
	    {
	        get => deleteButton;
	        set
	        {
	            if (Equals(deleteButton, value))
	            {
	                return;
	            }
	            deleteButton = value;
	            OnPropertyChanged();
	        }
	    }

	    public EditTicketPage(QRObject qrObject, TopicMobile topic)
	    {
	        ViewModel = new EditTicketViewModel(topic, qrObject);
	        Init();
	    }

        public EditTicketPage(Placement placement, TopicMobile topic)
        {
            ViewModel = new EditTicketViewModel(topic, placement);
            Init();
        }

        public EditTicketPage(Double2 location, Lot lot)
        {
            ViewModel = new EditTicketViewModel(location, lot);
            Init();
        }

        public EditTicketPage(Lot lot)
        {
            ViewModel = new EditTicketViewModel(lot);
            Init();
        }

        public EditTicketPage(Building building)
        {
            ViewModel = new EditTicketViewModel(building);
            Init();
        }

        /// <summary>
        /// Copies the two description fields and looks up Topic, Section and SectionUser in the
        /// caches by master ID. FirstOrDefault leaves Section or SectionUser null when no cached
        /// entry matches.
        /// </summary>
        public EditTicketPage(TicketMobile ticketMobile)
	    {
	        ViewModel = new EditTicketViewModel(ticketMobile);
	        ViewModel.Description = ticketMobile.Description;
            ViewModel.PlacementDescription = ticketMobile.PlacementDescription;
            var topic = TopicCache.Instance.GetTopic(ticketMobile.TopicMasterID);
	        ViewModel.Topic = topic;
	        var section = UserCache.Instance.OrganisationCache.Sections.FirstOrDefault(s => s.MasterID == ticketMobile.AssignedSectionMasterID);
            ViewModel.Section = section;
	        var sectionUser = UserCache.Instance.OrganisationCache.SectionUsers.FirstOrDefault(u => u.MasterID == ticketMobile.AssignedUserMasterID);
            ViewModel.SectionUser = sectionUser;
            // Edit mode is on only for a positive MasterID. For example, MasterID 42 gives the
            // Delete and Save toolbar items and the Allocation section but no Topic entry, while
            // MasterID 0 opens in create mode.
            Init(ticketMobile.MasterID>0);
        }

        public EditTicketPage(EditTicketViewModel viewModel)
        {
            ViewModel = viewModel;
            Init();
        }

        /// <summary>
        /// IsEditing is set before SetupUI because the toolbar and the form sections both depend on
        /// it.
        /// </summary>
        void Init(bool isEditing=false)
        {
            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
            BindingContext = ViewModel;

            ViewModel.InfoButtonClickHandler += InfoButtonClicked;
            ViewModel.HistoryButtonClickHandler += HistoryButtonClicked;
            ViewModel.SendHandler += OnSendClicked;
            ViewModel.DeleteHandler += OnDeleteClicked;
            ViewModel.MissingFieldsHandler += ViewModel_MissingFieldsHandler;
            ViewModel.IsEditing = isEditing;

            // Must run before PlacementView and EditView are used below, since those controls are
            // created here.
            InitializeComponent();
            ViewModel.TicketMobile.LayerData = ViewModel.TicketMobile.LayerData ?? new List<LayerFieldInstanceMobile>();
            FormViewHelper = new LayerFieldFormViewHelper(ViewModel.TicketMobile.LayerData, Navigation);

            SendButton = new ToolbarItem
            {
                Text = L.T("Save"),
                Icon = "Save.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                Command = ViewModel.SendCommand
            };

            DeleteButton = new ToolbarItem
            {
                Text = L.T("Delete"),
                Icon = "TrashWhite.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                Command = ViewModel.DeleteCommand
            };

            SetupUI();

            // In create mode with no topic, topic selection opens right away. In help-desk mode
            // OnTopicClick pops this page instead.
            if (ViewModel.Topic == null && !isEditing)
            {
                OnTopicClick();
            }
            PlacementView.SetPlacement(ViewModel.Placement);

            PlacementView.PlacementChanged += OnPlacementChanged;

            // In help-desk mode, tapping a building goes to OnBuildingClicked instead of the
            // placement view's own handling.
            if (WS.IsHelpDesk)
            {
                PlacementView.BuildingClickedOverride += OnBuildingClicked;
            }

            // HoldDescription is static text kept across pages. It fills only empty fields, so
            // text copied from an existing ticket wins.
            if (String.IsNullOrEmpty(ViewModel.Description))
            {
                ViewModel.Description = HoldDescription.Description;
            }
            if (String.IsNullOrEmpty(ViewModel.PlacementDescription))
            {
                ViewModel.PlacementDescription = HoldDescription.PlacementDescription;
            }
        }

        /// <summary>
        /// Removes any SelectTopicPage left in the navigation stack, then pops this page without
        /// animation.
        /// </summary>
        void OnBuildingClicked(object sender, EventArgs e)
        {
            var selectTopicPage = Navigation.NavigationStack.FirstOrDefault(p => p is SelectTopicPage);
            if (selectTopicPage != null)
                Navigation.RemovePage(selectTopicPage);
            
            Navigation.PopAsync(false);
        }

        /// <summary>
        /// The view model applies the new placement and the view shows the result. The change is
        /// passed on to any SelectTopicPage still on the stack, and topic selection is then opened
        /// again.
        /// </summary>
        private async void OnPlacementChanged(object sender, Placement e)
        {
            ViewModel.PlacementChanged(e);
            PlacementView.SetPlacement(ViewModel.Placement);
	        (Navigation.NavigationStack.FirstOrDefault(p => p is SelectTopicPage) as SelectTopicPage)?.SetPlacement(e);
            OnTopicClick();
        }

        /// <summary>
        /// Rebuilds the form and the toolbar from scratch. ToolbarItems.Clear keeps repeated calls,
        /// such as from RoomSelectionFinished, from adding duplicate items.
        /// </summary>
        private void SetupUI()
        {
            EditView.Items = GetFormSections();

            ToolbarItems.Clear();
            NavigationPage.SetBackButtonTitle(this, L.T("Back"));

            // On iOS outside help-desk mode, Save shows as text only, and a left-side Cancel
            // button closes the modal page.
            if (Device.RuntimePlatform == Device.iOS && !WS.IsHelpDesk)
            {
                SendButton.Icon = null;
                var CancelButton = new ToolbarItem
                {
                    Text = L.T("Cancel"),
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(x => { Navigation.PopModalAsyncFixed(); })
                };
                CancelButton.SetIsLeftBarButton(true);
                ToolbarItems.Add(CancelButton);
            }
            // Delete and Save are added only in edit mode. In create mode this method adds
            // neither.
            if (ViewModel.IsEditing)
            {
                ToolbarItems.Add(DeleteButton);
                ToolbarItems.Add(SendButton);
            }
        }
 
        /// <summary>
        /// Merges layer-field sections into the current items by UID. Existing sections whose UID
        /// matches a new one are removed, and the new ones are appended at the end. When the cache
        /// has no layer fields, the items stay unchanged.
        /// </summary>
        private void UpdateLayerfields()
        {
            var sections = new List<FormSection>(EditView.Items);
            var layerFields = LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry);
            if (layerFields == null || layerFields.Count == 0)
            {
                return;
            }

            var formSections = FormViewHelper.GetFormSections(layerFields);

            var sectionIds = formSections.Select(p => p.UID);
            var toRemove = sections.Where(x => sectionIds.Contains(x.UID)).ToList();
            if (toRemove != null)
            {
                foreach (var formSection in toRemove)
                    sections.Remove(formSection);
            }
            sections.AddRange(formSections);
            EditView.UpdateItems(sections);
        }

        /// <summary>
        /// Returns an empty list instead of null when there are no layer fields, so callers can
        /// AddRange it directly.
        /// </summary>
        private List<FormSection> GetLayerFieldSection()
        {
            var layerFields = LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry);
            if (layerFields == null || layerFields.Count == 0)
            {
                return new List<FormSection>();
            }
            return FormViewHelper.GetFormSections(layerFields);
        }

        /// <summary>
        /// The first section holds, in order, Topic (create mode only), Description (required, at
        /// least three lines), Placement description and Photos. Layer-field sections follow when a
        /// topic is selected, and Allocation comes last in edit mode.
        /// </summary>
        private List<FormSection> GetFormSections()
        {
            List<FormSection> sections = new List<FormSection>();
            var stackSection = new FormSection()
            {
                Children = new List<FormEntry>()
                {
                    new TextMultiLineFormEntry(ViewModel, "Description", "TopicSelected")
                    {
                        Label = L.T("Description") ,
                        Placeholder = L.T("Description") ,
                        MinimumLines = 3,
                        IsRequired = true
                    },
                    new TextMultiLineFormEntry(ViewModel, "PlacementDescription", "TopicSelected")
                    {
                        Label = L.T("Placement description") ,
                        Placeholder = L.T("Placement description") ,
                        MinimumLines = 1
                    },
                }
            };
            // Inserted at index 0 so Topic appears above Description.
            if (!ViewModel.IsEditing)
            {
                stackSection.Children.Insert(0, new NavigateFormEntry(ViewModel,"TopicName")
                {
                    Label = L.T("Topic"),
                    Placeholder = L.T("Select topic"),
                    Clicked = OnTopicClick,
                    Orientation = NavigateFormEntry.CellOrientation.Horizontal
                });
            }
            stackSection.Children.Add(new PhotoFormEntry(this, ViewModel, "Photos", "TopicSelected"));
            sections.Add(stackSection);

            if (ViewModel.TopicSelected)
            {
                sections.AddRange(GetLayerFieldSection());
            }

            if (ViewModel.IsEditing)
            {
                sections.Add(new FormSection()
                {
                    Title = L.T("Allocation"),
                    Children = new List<FormEntry>()
                {
                    new NavigateFormEntry(ViewModel,"SectionName")
                    {
                        Label = L.T("Section"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = Section_Tapped
                    },
                    new NavigateFormEntry(ViewModel,"SectionUserName")
                    {
                        Label = L.T("Responsible"),
                        Orientation = NavigateFormEntry.CellOrientation.Horizontal,
                        Clicked = SectionUser_Tapped
                    }
                }
                });
            }
            return sections;
        }

        /// <summary>
        /// Opens a room list for the placement's selected building, with RoomSelectionFinished as
        /// the callback.
        /// </summary>
        async void OnRoomClick()
        {
            var selectRoomPage = new SelectRoomFromListPage(ViewModel.Placement.SelectedBuilding, false);
            selectRoomPage.RoomSelected += RoomSelectionFinished;

            await Navigation.PushAsyncFixed(selectRoomPage);
        }

        /// <summary>
        /// Pops the list and detaches the handler. A room with MasterID 0 clears the selection to
        /// null. SetupUI then rebuilds the form.
        /// </summary>
        async void RoomSelectionFinished(object sender, RoomMobile e)
        {
            await Navigation.PopAsyncFixed();

            ((SelectRoomFromListPage)sender).RoomSelected -= RoomSelectionFinished;
            ViewModel.Placement.SelectedRoom = e.MasterID == 0 ? null : e;

            SetupUI();
        }

        void Section_Tapped()
        {
            // The current section's MasterID is passed in two argument positions, with 0 when no
            // section is set.
            OpenOrganisationPage(new SelectOrganizationPage(OrganisationObjectType.Section, ViewModel.Section?.MasterID ??0, ViewModel.Section?.MasterID ?? 0, 0, 0, 0, null, 0));
        }

        void SectionUser_Tapped()
        {
            // Passes the current user's MasterID and the current section's MasterID, each 0 when
            // unset.
            OpenOrganisationPage(new SelectOrganizationPage(OrganisationObjectType.SectionUser, ViewModel.SectionUser?.MasterID ?? 0, ViewModel.Section?.MasterID ?? 0, 0, 0, 0, null, 0));
        }

        /// <summary>
        /// Both events are hooked before the push. Each handler detaches both, so the page stops
        /// calling back after either a selection or a removal.
        /// </summary>
        async void OpenOrganisationPage(SelectOrganizationPage page)
        {

            page.ItemSelected += OrganisationItemSelected;
            page.ItemRemoved += OrganisationItemRemoved;

            await Navigation.PushAsyncFixed(page);
        }

        void OrganisationItemSelected(object sender, object e)
        {
            ((SelectOrganizationPage)sender).ItemSelected -= OrganisationItemSelected;
            ((SelectOrganizationPage)sender).ItemRemoved -= OrganisationItemRemoved;
            // The runtime type of the selected item decides whether Section or SectionUser is set.
            // Any other type changes nothing, but the page still pops.
            if (e is Section selectedSection)
            {
                ViewModel.Section = selectedSection;
            }
            else if (e is SectionUser selectedSectionUser)
            {
                ViewModel.SectionUser = selectedSectionUser;
            }
            Navigation.PopAsyncFixed();
        }

        /// <summary>
        /// A removal only closes the picker and leaves Section and SectionUser as they were.
        /// </summary>
        void OrganisationItemRemoved(object sender, OrganisationObjectType e)
        {
            ((SelectOrganizationPage)sender).ItemSelected -= OrganisationItemSelected;
            ((SelectOrganizationPage)sender).ItemRemoved -= OrganisationItemRemoved;
            Navigation.PopAsyncFixed();
        }

        void InfoButtonClicked(object sender, EventArgs eventArgs)
        {
            // Passes the view model's QrObject as it stands, which can be null.
            OnInfoClicked?.Invoke(this, ViewModel.QrObject);
        }
        void HistoryButtonClicked(object sender, EventArgs eventArgs)
        {
	        // Connectivity is checked when the button is tapped. Without it, an alert is shown and
	        // no page is pushed.
	        if (global::Common.DependencyServices.DependencyServiceFactory.AppUtils.IsInternetAvailable())
	        {
		        Navigation.PushAsyncFixed(new HistoryPage(ViewModel.QrObject));
	        }
	        else
	        {
		        DisplayAlert(L.T("No internet connection"),
			        L.T("The server could not be reached. Check your internet connection and try again."),
			        L.T("Close"));
	        }
        }

        /// <summary>
        /// Picks the SelectTopicPage constructor from the current context. The first branch catches
        /// every case with a placement and no QrObject. So the room branch runs only when a
        /// QrObject already exists, and it then replaces that object with one built from the room's
        /// HelpdeskInfo.
        /// </summary>
        void OnTopicClick()
        {
            if (WS.IsHelpDesk)
            {
                Navigation.PopAsync(false);
                return;
            }
            SelectTopicPage selectTopicPage;
            if (ViewModel.QrObject == null && ViewModel.Placement != null)
            {
                selectTopicPage = new SelectTopicPage(ViewModel.Placement, false);
            }
            else if ( ViewModel.Placement.SelectedRoom != null && ViewModel.Placement.SelectedRoom.HelpdeskInfo != null)
            {
                ViewModel.QrObject = new QRObject
                {
                    AvailableTopicMasterIds = ViewModel.Placement.SelectedRoom.HelpdeskInfo.AvailableTopicMasterIds,
                    RoomCategory = ViewModel.Placement.SelectedRoom.HelpdeskInfo.RoomCategory,
                    BuildingMasterId = ViewModel.Placement.SelectedRoom.HelpdeskInfo.BuildingMasterId,
                    ObjectType = ViewModel.Placement.SelectedRoom.HelpdeskInfo.ObjectType,
                    MasterID = ViewModel.Placement.SelectedRoom.HelpdeskInfo.MasterID,
                    RoomName = ViewModel.Placement.SelectedRoom.HelpdeskInfo.RoomName
                };
                selectTopicPage = new SelectTopicPage(ViewModel.QrObject, ViewModel.Placement.SelectedBuilding, false);
            }

            else if (ViewModel.QrObject != null || ViewModel.Placement.SelectedBuilding != null)
            {
                selectTopicPage = new SelectTopicPage(ViewModel.QrObject, ViewModel.Placement.SelectedBuilding, false);
            }
            else
            {
                selectTopicPage = new SelectTopicPage(ViewModel.Placement, false);
            }

            // TopicSelected detaches itself when it fires. PlacementChanged updates the view model
            // while the topic page stays open.
            selectTopicPage.TopicSelected += TopicSelected;
            selectTopicPage.PlacementChanged += OnPlacementChangedOnSelectTopicPage;
            Navigation.PushAsyncFixed(selectTopicPage);
        }

        /// <summary>
        /// Unlike OnPlacementChanged, this does not reopen topic selection, because the topic page
        /// raising the event is still showing.
        /// </summary>
        private async void OnPlacementChangedOnSelectTopicPage(object sender, Placement e)
        {
            ViewModel.PlacementChanged(e);
            PlacementView.SetPlacement(ViewModel.Placement);
        }
        
        /// <summary>
        /// The topic is set before the pop. After the pop, UpdateLayerfields merges the layer
        /// sections, and GetFormSections then replaces all items again, including layer-field
        /// sections when TopicSelected holds.
        /// </summary>
        async void TopicSelected(object sender, SelectableTopicMobile topic)
        {
            (sender as SelectTopicPage).TopicSelected -= TopicSelected;
            ViewModel.Topic = topic.Topic;
            await Navigation.PopAsyncFixed();
            UpdateLayerfields();
            EditView.Items = GetFormSections();
        }

        void ViewModel_MissingFieldsHandler(object sender, List<string> missingFields)
        {
            // For example, missing fields "Description" and "Topic" give the translated heading, a
            // colon, a blank line, then "Description, Topic".
            var infoMessage = $"{L.T("The following fields are required")}:\n\n{String.Join(", ", missingFields)}";
            DisplayAlert(L.T("Missing fields"), infoMessage, L.T("OK"));
        }

        /// <summary>
        /// In create mode, copies the placement's IDs, coordinates and map position, plus the
        /// placement description, into a new PlacementMobile and marks the ticket New.
        /// </summary>
        async void OnSendClicked(object sender, EventArgs args)
        {
            if (!ViewModel.IsEditing)
            {
                ViewModel.TicketMobile.PlacementMobile = new PlacementMobile
                {
                    DrawingMasterID = ViewModel.Placement.DrawingMasterID,
                    FloorMasterID = ViewModel.Placement.FloorMasterID,
                    Latitude = ViewModel.Placement.Latitude,
                    Longitude = ViewModel.Placement.Longitude,
                    MapX = ViewModel.Placement.MapX,
                    MapY = ViewModel.Placement.MapY,
                    RelatedAssetMasterID = ViewModel.Placement.RelatedAssetMasterID,
                    RelatedBuildingMasterID = ViewModel.Placement.RelatedBuildingMasterID,
                    RelatedLotMasterID = ViewModel.Placement.RelatedLotMasterID,
                    RelatedRoomMasterID = ViewModel.Placement.RelatedRoomMasterID,
                    PlacementDescription = ViewModel.PlacementDescription
                };

                ViewModel.TicketMobile.HDStatus = HelpDeskStatusEnum.New;
                // Copies ObjectMasterID into the relation field that matches the object type. For
                // example, type Room with ObjectMasterID 17 sets RelatedRoomMasterID to 17. Any
                // other type leaves the relation fields unchanged.
                switch ((CalbedexFmObjectTypeEnum)ViewModel.TicketMobile.CalbedexFmObjectType)
                {
                    case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                        ViewModel.TicketMobile.RelatedBuildingPartMasterID = ViewModel.TicketMobile.ObjectMasterID;
                        break;
                    case CalbedexFmObjectTypeEnum.Room:
                        ViewModel.TicketMobile.RelatedRoomMasterID = ViewModel.TicketMobile.ObjectMasterID;
                        break;
                    case CalbedexFmObjectTypeEnum.Building:
                        ViewModel.TicketMobile.RelatedBuildingMasterID = ViewModel.TicketMobile.ObjectMasterID;
                        break;
                    case CalbedexFmObjectTypeEnum.Lot:
                        ViewModel.TicketMobile.LotMasterID = ViewModel.TicketMobile.ObjectMasterID;
                        break;
                }
            }
            // In help-desk mode only listeners are notified: nothing is queued and the page stays
            // open. Otherwise listeners are notified first, then the Edit action is queued and
            // fired, and the modal closes on the main thread.
            if (WS.IsHelpDesk)
            {
                OnSendCompleted?.Invoke(this, ViewModel);
            }
            else
            {
                OnSendCompleted?.Invoke(this, ViewModel);
                var action = new TicketAction(ViewModel.TicketMobile, TicketMobileAction.Edit);
                Outbox<TicketAction>.Instance.AddAction(action);
                Outbox<TicketAction>.Instance.Fire(false);
                Device.BeginInvokeOnMainThread(() => { Navigation.PopModalAsyncFixed(); });
            }
            // Cleared after every send, so the next new ticket starts without the held text.
            HoldDescription.Description = String.Empty;
            HoldDescription.PlacementDescription = String.Empty;
        }

        /// <summary>
        /// Runs only when the user confirms. DeleteCompleted is raised with null arguments after
        /// the pop finishes, not before.
        /// </summary>
        async void OnDeleteClicked(object sender, EventArgs args)
        {
            if (await DisplayAlert(L.T("Delete ticket?"), L.T("Are you sure you wish to delete this ticket?"), L.T("Delete"), L.T("Cancel")))
            {
                var action = new TicketAction(ViewModel.TicketMobile, TicketMobileAction.Delete);
                Outbox<TicketAction>.Instance.AddAction(action);
                Outbox<TicketAction>.Instance.Fire(false);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsyncFixed();
                    DeleteCompleted?.Invoke(this, null);
                });
            }
        }
    }
}
