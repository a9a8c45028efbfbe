/*
 * Holds the state of a help-desk ticket form, used both to create a new ticket and to edit an
 * existing one. Every constructor calls Init first to set the title and create the commands, then
 * fills a topic, a scanned QR object and/or the Placement (building, lot, GPS position, floor,
 * room). The view binds to display strings and flags that are computed from Placement, Topic,
 * QrObject and IsEditing, so the setters of those properties raise change notifications for the
 * values that depend on them. SendAsync validates the form, copies the placement, topic, text and
 * photos onto TicketMobile, and then raises SendHandler, leaving submission to whoever handles
 * that event. The Section and SectionUser setters write the assignment IDs straight into
 * TicketMobile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using RalsaRo.Geometry2D;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Controls.PlacementControl;
using FM.Database;
using FM.Rooms.Caching;
using FM.Service;

namespace FM.Common.ViewModels
{
	/// <summary>
	/// The view talks back through events rather than through services: validation failures, send,
	/// delete and the info and history buttons are each reported to the page as events.
	/// </summary>
	public class EditTicketViewModel : ViewModelBase
	{
		/// <summary>
		/// Raised by ValidateForm with the localized names of the fields that are missing, and only
		/// when that list is not empty.
		/// </summary>
		public event EventHandler<List<string>> MissingFieldsHandler;

		public event EventHandler SendHandler;

		public event EventHandler DeleteHandler;

        public event EventHandler InfoButtonClickHandler;

        public event EventHandler HistoryButtonClickHandler;

		public bool IncludeComplaint => Settings.HasRightsToComplain;

	    public bool ShowInfoButton=>Settings.IncludeExtendedInfo;

        public string PrimaryInfo
        {
            get { return GetLocationName(); }
        }

        public string SecondaryInfo
        {
            get { return GetSecondaryInfomation(); }
        }

	    public string TertiaryInfo
	    {
	        get { return GetTertiaryInfomation(); }
	    }

	    /// <summary>
	    /// A building takes precedence over a lot: a building shows its address, a lot shows the
	    /// localized "Lot" label followed by its name, and with neither the result is an empty
	    /// string.
	    /// </summary>
	    private string GetSecondaryInfomation()
	    {
            if (Placement.SelectedBuilding != null)
            {
                return Placement.SelectedBuilding.Address;
            }
	        if (Placement.SelectedLot != null)
	        {
	            return L.T("Lot") +": "+Placement.SelectedLot.Name;
	        }
	        return "";
	    }

	    /// <summary>
	    /// Uses the same building-before-lot order as the secondary line and formats it as "Estate
	    /// - Location".
	    /// </summary>
	    private string GetTertiaryInfomation()
	    {
            if (Placement.SelectedBuilding != null)
            {
                return $"{Placement.SelectedBuilding.EstateName} - {Placement.SelectedBuilding.LocationName}";
            }
	        if (Placement.SelectedLot != null)
	        {
	            return $"{Placement.SelectedLot.EstateName} - {Placement.SelectedLot.LocationName}";
	        }
	        return "";
        }

	    /// <summary>
	    /// Order of precedence: building name, then GPS coordinates, then lot name. The coordinates
	    /// are formatted with the invariant culture, so a position of (55.5, 12.25) is shown as
	    /// "55.5, 12.25" even on a device whose locale uses a decimal comma.
	    /// </summary>
	    private string GetLocationName()
	    {
            if (Placement.SelectedBuilding != null)
            {
                return Placement.SelectedBuilding.Name;
            }
            if (Placement.SelectedGpsPosition != null)
            {
                return Placement.SelectedGpsPosition.Value.X.ToString(CultureInfo.InvariantCulture) + ", " + Placement.SelectedGpsPosition.Value.Y.ToString(CultureInfo.InvariantCulture);
            }
            if (Placement.SelectedGpsPosition == null && Placement.SelectedLot != null)
            {
                return Placement.SelectedLot.Name;
            }
            return "";
        }

		/// <summary>
		/// The command properties are assigned only in Init; the private setters raise a change
		/// notification only when the instance actually changes.
		/// </summary>
		ICommand _SendCommand;
		public ICommand SendCommand
		{
			get { return _SendCommand; }
			private set
			{
				if (object.Equals(_SendCommand, value))
					return;

				_SendCommand = value;
				OnPropertyChanged();
			}
		}

		ICommand _DeleteCommand;
		public ICommand DeleteCommand
		{
			get { return _DeleteCommand; }
			private set
			{
				if (object.Equals(_DeleteCommand, value))
					return;

				_DeleteCommand = value;
				OnPropertyChanged();
			}
		}

        ICommand _InfoButtonClickCommand;
        public ICommand InfoButtonClickCommand
        {
            get { return _InfoButtonClickCommand; }
            private set
            {
                if (object.Equals(_InfoButtonClickCommand, value))
                    return;

                _InfoButtonClickCommand = value;
                OnPropertyChanged();
            }
        }

	    ICommand _HistoryButtonClickCommand;
	    public ICommand HistoryButtonClickCommand
	    {
	        get { return _HistoryButtonClickCommand; }
	        private set
	        {
	            if (object.Equals(_HistoryButtonClickCommand, value))
	                return;

	            _HistoryButtonClickCommand = value;
	            OnPropertyChanged();
	        }
	    }

		/// <summary>
		/// Starts as an empty Placement so that constructors can set its members directly. Changing
		/// those members raises no notification from this class; only replacing the whole object
		/// does.
		/// </summary>
		Placement _Placement = new Placement();
		public Placement Placement
		{
			get { return _Placement; }
			// PrimaryInfo, SecondaryInfo, TertiaryInfo and BuildingName are all read from
			// Placement, so replacing it has to refresh every one of them.
			set
			{
				if (object.Equals(_Placement, value))
					return;

				_Placement = value;
			    OnPropertyChanged(nameof(PrimaryInfo));
			    OnPropertyChanged(nameof(SecondaryInfo));
			    OnPropertyChanged(nameof(TertiaryInfo));
			    OnPropertyChanged(nameof(BuildingName));
			    OnPropertyChanged(nameof(Placement));
			}
		}

        /// <summary>
        /// For example "Main (Estate - Site)"; an empty string when no building is selected.
        /// </summary>
        public string BuildingName
        {
            get { return (Placement.SelectedBuilding != null) ? $"{Placement.SelectedBuilding.Name} ({Placement.SelectedBuilding.EstateName} - {Placement.SelectedBuilding.LocationName})" : ""; }
	    }

	    TopicMobile _Topic;
		public TopicMobile Topic
		{
			get { return _Topic; }
			// ShowSend depends on TopicSelected, so it has to be refreshed together with the
			// topic.
			set
			{
				if (object.Equals(_Topic, value))
					return;

				_Topic = value;
			    OnPropertyChanged(nameof(TopicName));
			    OnPropertyChanged(nameof(TopicSelected));
				OnPropertyChanged(nameof(ShowSend));
				OnPropertyChanged();
			}
		}

        public string TopicName => Topic?.Name ?? "";

	    public bool TopicSelected => Topic != null;

		QRObject _QrObject;
		public QRObject QrObject
		{
			get { return _QrObject; }
			// IsQrObject and ShowInfo are derived from QrObject and are refreshed here.
			set
			{
				if (object.Equals(_QrObject, value))
					return;

				_QrObject = value;
			    OnPropertyChanged(nameof(IsQrObject));
			    OnPropertyChanged(nameof(ShowInfo));
			    OnPropertyChanged();
			}
		}

        /// <summary>
        /// The text lives on TicketMobile itself, and each change is copied into HoldDescription as
        /// well. The ordinal comparison means that even a change in letter case counts as an edit.
        /// </summary>
        public string Description
        {
            get { return TicketMobile.Description; }
            set
            {
                if(String.Equals(Description, value, StringComparison.Ordinal))
                    return;
                TicketMobile.Description = value;
                HoldDescription.Description = value;
                OnPropertyChanged();
            }
        }

        public string PlacementDescription
        {
            get { return TicketMobile.PlacementDescription; }
            set
            {
                if (String.Equals(PlacementDescription, value, StringComparison.Ordinal))
                    return;
                TicketMobile.PlacementDescription = value;
                HoldDescription.PlacementDescription = value;
                OnPropertyChanged();
            }
        }

		bool _IsComplaint;
		public bool IsComplaint
		{
			get { return _IsComplaint; }
			set
			{
				if (_IsComplaint == value)
					return;

				_IsComplaint = value;
				OnPropertyChanged();
			}
		}

		ObservableCollection<DocumentFile> _Photos=new ObservableCollection<DocumentFile>();
		public ObservableCollection<DocumentFile> Photos
		{
			get { return _Photos; }
			set
			{
				if (object.Equals(_Photos, value))
					return;

				_Photos = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// A new ticket starts with status New and action Edit. The TicketMobile constructor
		/// replaces the whole object with the ticket that is being edited.
		/// </summary>
		public TicketMobile TicketMobile = new TicketMobile {HDStatus = HelpDeskStatusEnum.New, Action = WorkOrderActionEnum.Edit};

		public EditTicketViewModel (TopicMobile topic, QRObject scannedObject)
		{
			Init();

			Topic = topic;
			QrObject = scannedObject;
		}

		public EditTicketViewModel(TopicMobile topic, Double2? location, Lot lot)
		{
			Init();

			Topic = topic;
			Placement.SelectedGpsPosition = location;
			Placement.SelectedLot = lot;
		}

		public EditTicketViewModel(TopicMobile topic, Lot lot)
		{
			Init();

			Topic = topic;
			Placement.SelectedLot = lot;
		}

		public EditTicketViewModel(TopicMobile topic, Placement placement)
		{
			Init();

			Topic = topic;
		    Placement = placement;
		}


		/// <summary>
		/// The topic is left unset, so ShowSend stays false until a topic is chosen.
		/// </summary>
		public EditTicketViewModel (QRObject scannedObject, Building building)
		{
			Init();

			Placement.SelectedBuilding = building;
			QrObject = scannedObject;
		}

        /// <summary>
        /// Copies the object info into a QRObject so that the rest of the class treats it exactly
        /// like a scanned code.
        /// </summary>
        public EditTicketViewModel(HelpdeskObjectInfo scannedObject, Building building)
        {
            Init();

            Placement.SelectedBuilding = building;
            QrObject = new QRObject()
            {
                AssetLabel = scannedObject.AssetLabel,
                AvailableTopicMasterIds = scannedObject.AvailableTopicMasterIds,
                BuildingMasterId = scannedObject.BuildingMasterId,
                ClassificationMasterID = scannedObject.ClassificationMasterID,
                ClassificationName = scannedObject.ClassificationName,
                MasterID = scannedObject.MasterID,
                ObjectType = scannedObject.ObjectType,
                RoomCategory = scannedObject.RoomCategory,
                RoomName = scannedObject.RoomName
            };
        }

        public EditTicketViewModel (Building building)
		{
			Init();

			Placement.SelectedBuilding = building;
		}

		public EditTicketViewModel (Double2? location, Lot lot)
		{
			Init();

			Placement.SelectedGpsPosition = location;
			Placement.SelectedLot = lot;
		}

		public EditTicketViewModel (Lot lot)
		{
			Init();

			Placement.SelectedLot = lot;
		}

		/// <summary>
		/// Rebuilds the Placement from the caches using the IDs stored on the ticket. The building
		/// is always looked up; the lot is looked up only when LotMasterID has a value, and the
		/// room and floor only when their IDs are above zero.
		/// </summary>
		public EditTicketViewModel (TicketMobile ticketMobile)
		{
			Init();

			TicketMobile = ticketMobile;

            var building = BuildingCache.Instance.GetBuilding(ticketMobile.RelatedBuildingMasterID);
		    Placement.SelectedBuilding = building;
            if (ticketMobile.LotMasterID != null)
		    {
                var lot = LotCache.Instance.GetLot(ticketMobile.LotMasterID.Value);
                Placement.SelectedLot = lot;
            }
            if (ticketMobile.RelatedRoomMasterID > 0)
            {
                var room = RoomReportCache.Instance.GetRoom(ticketMobile.RelatedRoomMasterID);
                Placement.SelectedRoom = room;
            }
            if (ticketMobile.FloorMasterID > 0)
            {
                var floor = FloorCache.Instance.GetFloor(ticketMobile.FloorMasterID);
                Placement.SelectedFloor = floor;
            }
        }

		/// <summary>
		/// The info and history commands do nothing except forward the click to their events, with
		/// null event arguments.
		/// </summary>
		void Init()
		{
			PageTitle = L.T("Ticket");
			SendCommand = new ClickCommand (SendAsync);
			DeleteCommand = new ClickCommand(Delete);
            InfoButtonClickCommand = new ClickCommand(()=>
            {
                InfoButtonClickHandler?.Invoke(this, null);
            });
		    HistoryButtonClickCommand = new ClickCommand(() =>
		    {
		        HistoryButtonClickHandler?.Invoke(this, null);
		    });
		}

		public void Delete()
		{
			DeleteHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// async void so it can be bound directly to a ClickCommand. Validation runs first, then
		/// the photo check; only after both pass is TicketMobile filled in and SendHandler raised.
		/// </summary>
		public async void SendAsync()
		{
			if (!ValidateForm())
				return;

			// Topic cannot be null here, because ValidateForm reports a missing topic and returns
			// false in that case.
			if (Topic.PhotoRequired)
			{
				// The resulting amount equals the number of items in Photos; with zero photos the
				// user is alerted and nothing is sent.
				var photosAmount = Photos.Select(x => new MobilePhoto{Data = x.FileBytes}).ToList().Count;
				if (photosAmount < 1)
				{
					var message = L.UT("A photo is required!");
					await Application.Current.MainPage.DisplayAlert(message, null, L.T("Ok"));
					return;
				}
			}

            // When editing, only the photos are copied onto the ticket; the description and
            // placement description were already written to TicketMobile by their setters.
            if(IsEditing)
                TicketMobile.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();
            else
            {
                // The ticket's target object is picked in this order: QR object, building (plus
                // floor and room if they are set), GPS position (plus lot if one is set), and
                // finally the lot alone.
                if (QrObject != null)
                {
                    TicketMobile.ObjectMasterID = QrObject.MasterID;
                    TicketMobile.CalbedexFmObjectType = (int) QrObject.ObjectType;
                }
                else if (Placement.SelectedBuilding != null)
                {
                    TicketMobile.ObjectMasterID = Placement.SelectedBuilding.MasterID;
                    TicketMobile.CalbedexFmObjectType = (int)CalbedexFmObjectTypeEnum.Building;
                    if (Placement.SelectedFloor != null)
                    {
                        TicketMobile.FloorMasterID = Placement.FloorMasterID;
                    }
                    if (Placement.SelectedRoom != null)
                    {
                        TicketMobile.RelatedRoomMasterID = Placement.RelatedRoomMasterID;
                        TicketMobile.RoomName = Placement.SelectedRoom.RoomName;
                    }
                }
                else if (Placement.SelectedGpsPosition != null)
                {
                    // A GPS ticket always records the coordinates, with X stored as latitude and Y
                    // as longitude; the lot IDs are added only when a lot is also selected.
                    if (Placement.SelectedLot != null)
                    {
                        TicketMobile.ObjectMasterID = Placement.SelectedLot.MasterID;
                        TicketMobile.LotMasterID = Placement.SelectedLot.MasterID;
                        TicketMobile.CalbedexFmObjectType = (int)CalbedexFmObjectTypeEnum.Lot;
                    }
                    TicketMobile.Latitude = Placement.SelectedGpsPosition.Value.X;
                    TicketMobile.Longitude = Placement.SelectedGpsPosition.Value.Y;
                }
                else if (Placement.SelectedLot != null)
                {
                    TicketMobile.ObjectMasterID = Placement.SelectedLot.MasterID;
                    TicketMobile.LotMasterID = Placement.SelectedLot.MasterID;
                    TicketMobile.CalbedexFmObjectType = (int)CalbedexFmObjectTypeEnum.Lot;
                }
                TicketMobile.TopicMasterID = Topic.MasterId;
                TicketMobile.IsComplaint = IsComplaint;
                // Cleaning goes through the property setters, so TicketMobile and HoldDescription
                // both receive the cleaned text.
                Description = Description.Clean();
                PlacementDescription = PlacementDescription.Clean();
                TicketMobile.Description = Description;
                TicketMobile.PlacementDescription = PlacementDescription;
                TicketMobile.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();
            }

            SendHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns true only when no field is missing and the description is not blank. A blank
		/// description makes the form invalid on every platform, but it is added to the list of
		/// missing names only on iOS; on other platforms it raises a property change instead.
		/// </summary>
		bool ValidateForm()
		{
			var valid = true;
			var missingFields = new List<string>();

			// A topic counts as missing when it is null or its MasterId is zero or negative.
			if (Topic == null || Topic.MasterId <= 0)
			{
				missingFields.Add(L.T("Topic"));
			}

			if (String.IsNullOrWhiteSpace(Description))
			{
				valid = false;
				if (Device.RuntimePlatform == Device.iOS)
				{
					missingFields.Add(L.T("Description"));
				}
			    OnPropertyChanged(nameof(Description));
			}

			if (LayerFields != null)
				foreach (LayerFieldMobile lf in LayerFields)
				{
                    // An obligatory field counts as empty when there is no LayerData entry with
                    // its ID, or when that entry's TextValue is null or empty. Top-level boolean
                    // fields are exempt from this check, but child fields are checked whatever
                    // their type.
                    var isEmpty = string.IsNullOrEmpty(TicketMobile.LayerData?.FirstOrDefault(x=>x.LayerFieldMasterID == lf.MasterID)?.TextValue);

					if (lf.IsObligatory && isEmpty && lf.LayerFieldType != LayerFieldTypeEnum.TYPE_BOOLEAN)
						missingFields.Add(lf.Name);

		            foreach (LayerFieldMobile child in lf.Children)
		            {
                        isEmpty = string.IsNullOrEmpty(TicketMobile.LayerData?.FirstOrDefault(x => x.LayerFieldMasterID == child.MasterID)?.TextValue);

                        if (child.IsObligatory && isEmpty)
			                missingFields.Add(child.Name);
		            }
				}

            // Because the handler fires only for a non-empty list, a blank description on a
            // non-iOS device returns false without raising this event.
            if (missingFields.Count > 0)
				MissingFieldsHandler?.Invoke(this, missingFields);

			return missingFields.Count == 0 && valid;
		}

        /// <summary>
        /// A selected building limits the topics to its available topic IDs. Otherwise the topics
        /// come from the QR object, and they are filtered further by its AvailableTopicMasterIds
        /// only when that list is non-empty.
        /// </summary>
        public List<TopicMobile> GetTopics()
        {
            if (Placement.SelectedBuilding != null)
            {
                return TopicCache.Instance.GetTopics(Placement.SelectedBuilding.AvailableTopicMasterIds);
            }
            var topics = TopicCache.Instance.GetTopics(QrObject.ToCommonQRObject());
            if (QrObject?.AvailableTopicMasterIds != null && QrObject.AvailableTopicMasterIds.Count > 0)
            {
                topics = topics.Where(x => QrObject.AvailableTopicMasterIds.Contains(x.MasterId)).ToList();
            }
            return topics;
        }

        public bool ShowInfo { get { return QrObject == null && !IsEditing; } }

        bool _IsEditing;
        public bool IsEditing
        {
            get { return _IsEditing; }
            set
            {
                if (_IsEditing == value)
                    return;
                _IsEditing = value;
                OnPropertyChanged(nameof(ShowInfo));
                OnPropertyChanged(nameof(ShowSend));
                OnPropertyChanged();
            }
        }

        public bool IsQrObject => QrObject != null;
        public bool ShowSend => TopicSelected && !IsEditing;

		/// <summary>
		/// Read from the cache again on every access, including once per validation.
		/// </summary>
		public List<LayerFieldMobile> LayerFields => LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry);

        Section _Section;
        public Section Section
        {
            get { return _Section; }
            // When the section ID differs from the ticket's assigned ID, the ticket takes the new
            // ID (0 for null) and the user is cleared, which also resets AssignedUserMasterID to
            // 0. If the section then has exactly one user, that user is selected automatically;
            // for example, a section with a single member gets that member assigned.
            set
            {
                if (object.Equals(_Section, value))
                    return;

                _Section = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SectionName));

                if (TicketMobile.AssignedSectionMasterID != value?.MasterID)
                {
                    TicketMobile.AssignedSectionMasterID = value?.MasterID ?? 0;
                    SectionUser = null;
                }
                var users = UserCache.Instance.OrganisationCache.SectionUsers.Where(u => u.SectionID == value?.MasterID).ToList();
                if (users.Count == 1)
                {
                    SectionUser = users.First();
                }
            }
        }

        public string SectionName => Section?.Name ?? "";

		private SectionUser sectionUser;
		public SectionUser SectionUser
		{
			get { return sectionUser; }
			// Stores the user's MasterID on the ticket as the assigned user, or 0 when the user is
			// cleared.
			set
			{
				if (object.Equals(sectionUser, value))
					return;

				sectionUser = value;
                OnPropertyChanged(nameof(SectionUserName));

                TicketMobile.AssignedUserMasterID = value?.MasterID ?? 0;

				OnPropertyChanged();
			}
		}

        public string SectionUserName => SectionUser?.Name ?? "";

        /// <summary>
        /// Assigns through the Placement setter so that every dependent display string is
        /// refreshed.
        /// </summary>
        public void PlacementChanged(Placement placement)
        {
            Placement = placement;
        }
	}
}
