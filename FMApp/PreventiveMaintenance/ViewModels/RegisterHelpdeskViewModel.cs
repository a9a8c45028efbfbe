/*
 * Backs a screen for raising a new helpdesk ticket about a building, building part or room
 * described by a HelpdeskObjectInfo. The constructor builds a HelpDeskMobile draft, links it to
 * the object's master id according to the object type, and loads the topics offered for that
 * object. Bindings edit the draft through the wrapper properties and Topic, which writes
 * TopicMasterId into the draft. SendCommand runs Send, which checks that a topic is chosen, copies
 * photo bytes into the draft, queues it in the HelpDeskAction outbox, fires the outbox and then
 * raises SendHandler. If no topic is chosen, Send raises MissingFieldsHandler instead and stops.
 */
using Common;
using Common.Caching;
using Common.Caching.Synchronization;
using FM;
using FM.Common.Caching;
using FM.Service;
using FM.PreventiveMaintenance.Caching;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using static Common.Utilities.L;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public class RegisterHelpdeskViewModel : global::Common.ViewModels.ViewModelBase
    {

        /// <summary>
        /// Read by the Building getter and by the constructor, so it has to be set before either
        /// runs; the constructor assigns it first.
        /// </summary>
        public HelpdeskObjectInfo ObjectInfo;

        #region Commands

        private ICommand sendCommand;
        public ICommand SendCommand
        {
            get { return sendCommand; }
            private set
            {
                if (Equals(sendCommand, value)) return;
                sendCommand = value;
                OnPropertyChanged("SendCommand");
            }
        }

        #endregion

        #region Events

        public event EventHandler SendHandler;
        public event EventHandler<List<string>> MissingFieldsHandler;

        #endregion

        private HelpDeskMobile helpDesk;
        public HelpDeskMobile HelpDesk
        {
            get
            {
                return helpDesk;
            }
            set
            {
                if (Equals(helpDesk, value)) return;
                helpDesk = value;
                // PlacementDescription and Description read through to the draft, so they are
                // notified too; without this, bindings would keep showing the replaced draft's
                // text.
                OnPropertyChanged(nameof(PlacementDescription));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(HelpDesk));
            }
        }

        #region Cached properties

        private BuildingInfo _Building;
        public BuildingInfo Building
        {
            get
            {
                // Loaded from the cache on first read and kept after that. If the cache returns
                // null, the lookup runs again on the next read.
                if (_Building == null)
                {
                    _Building = FM.Common.Caching.BuildingCache.Instance.GetBuilding(ObjectInfo.BuildingMasterId);
                }
                return _Building;
            }
        }

        private FormattedString formattedDescription;
        public FormattedString FormattedDescription
        {
            get { return formattedDescription; }
            set
            {
                if (Equals(formattedDescription, value)) return;
                formattedDescription = value;
                OnPropertyChanged("FormattedDescription");
            }
        }

        private ObservableCollection<global::Common.Models.PhotoFile> photos;
        public ObservableCollection<global::Common.Models.PhotoFile> Photos
        {
            get { return photos; }
            set
            {
                if (Equals(photos, value)) return;
                photos = value;
                OnPropertyChanged(nameof(Photos));
            }
        }

        /// <summary>
        /// Values returned by the location data properties until their setters assign others;
        /// _AssetName starts null.
        /// </summary>
        private string _BuildingName = "Hus 7";
        private string _EstateName = "Nordby Park";
        private string _LocationName = "Nordby";
        private string _RoomName = "Rum 1.002";
        private string _AssetName;

        #endregion

        public RegisterHelpdeskViewModel(HelpdeskObjectInfo objectInfo)
        {
            ObjectInfo = objectInfo;
            // Built once from ObjectInfo, so reassigning ObjectInfo later does not refresh it.
            FormattedDescription = RpcUtilities.GetFormattedDescription(ObjectInfo);
            SendCommand = new Command(Send);
            Photos = new ObservableCollection<global::Common.Models.PhotoFile>();

            PageTitle = T("New ticket");

            // Going through the HelpDesk setter raises the wrapper notices, so bindings pick up
            // the new draft. It starts with the empty GUID string, Open status and the Create
            // action.
            HelpDesk = new HelpDeskMobile
            {
                GUID = Guid.Empty.ToString(),
                HDStatus = HelpDeskStatusEnum.Open,
                Action = WorkOrderActionEnum.Create
            };

            AvailableTopics = TopicCache.Instance.GetTopics(objectInfo);
            // With no topics from the cache, a single entry with MasterId 0 is added so the picker
            // is not empty. Choosing it sets TopicMasterId to 0, which ValidateForm still reports
            // as a missing topic.
            if (AvailableTopics.Count == 0)
            {
                AvailableTopics.Add(new TopicMobile { MasterId = 0, Name = T("No topics defined") });
            }

            // Only the id matching the object type is set. Any other object type leaves all three
            // related ids unset.
            switch (objectInfo.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Building:
                    HelpDesk.RelatedBuildingMasterID = objectInfo.MasterID;
                    break;
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    HelpDesk.RelatedBuildingPartMasterID = objectInfo.MasterID;
                    break;
                case CalbedexFmObjectTypeEnum.Room:
                    HelpDesk.RelatedRoomMasterID = objectInfo.MasterID;
                    break;
            }
            
        }

        private void Send()
        {
            if (!ValidateForm())
                return;

            // Reads the backing field, which the constructor sets to an empty collection, so with
            // no photos the draft gets an empty list. Only FileBytes of each PhotoFile is sent.
            HelpDesk.Photos = photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();

            var action = new HelpDeskAction(HelpDesk, HelpDeskMobileAction.CreateRequest);
            // The action is queued before Fire so that the firing includes it. SendHandler is
            // raised once Fire returns.
            Outbox<HelpDeskAction>.Instance.AddAction(action);

            Outbox<HelpDeskAction>.Instance.Fire(false);

            SendHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A TopicMasterId of 0 or below counts as missing. MissingFieldsHandler receives the
        /// translated names only when something is missing, and the method returns true only when
        /// the list is empty.
        /// </summary>
        private bool ValidateForm(bool dispatchEvent = true)
        {
            var missingParameters = new List<string>();
            if (HelpDesk.TopicMasterId <= 0)
            {
                missingParameters.Add(global::Common.Utilities.Language.Translate("Topic"));
            }
            

            if (missingParameters.Count > 0)
            {
                MissingFieldsHandler?.Invoke(this, missingParameters);
            }
            return missingParameters.Count == 0;
        }

        #region Wrappers

        public string PlacementDescription
        {
            get { return HelpDesk?.PlacementDescription; }
            set
            {
                // Compared with the current value so that unchanged input raises no notice. When
                // there is no draft, the value is dropped.
                if (string.Equals(PlacementDescription, value, StringComparison.Ordinal)) return;
                if (HelpDesk != null)
                {
                    HelpDesk.PlacementDescription = value;
                    OnPropertyChanged(nameof(PlacementDescription));
                }
            }
        }
        public string Description
        {
            // A null description reads as "". Setting "" while it is null therefore counts as
            // unchanged and leaves the draft's value null.
            get { return HelpDesk?.Description ?? ""; }
            set
            {
                if (string.Equals(Description, value, StringComparison.Ordinal)) return;
                if (HelpDesk != null)
                {
                    HelpDesk.Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        #endregion

        #region Location data

        public string BuildingName
        {
            get => _BuildingName;
            set
            {
                if (value == _BuildingName) return;
                _BuildingName = value;
                OnPropertyChanged(nameof(BuildingName));
            }
        }
        public string EstateName
        {
            get => _EstateName;
            set
            {
                if (value == _EstateName) return;
                _EstateName = value;
                OnPropertyChanged(nameof(EstateName));
            }
        }
        public string LocationName
        {
            get => _LocationName;
            set
            {
                if (value == _LocationName) return;
                _LocationName = value;
                OnPropertyChanged(nameof(LocationName));
            }
        }

        public string RoomName
        {
            get => _RoomName;
            set
            {
                if (value == _RoomName) return;
                _RoomName = value;
                OnPropertyChanged(nameof(RoomName));
            }
        }

        public string AssetName
        {
            get => _AssetName;
            set
            {
                if (value == _AssetName) return;
                _AssetName = value;
                OnPropertyChanged(nameof(AssetName));
            }
        }
        #endregion


        #region Topic

        /// <summary>
        /// Has no setter of its own; the Topic setter raises its notice.
        /// </summary>
        public string TopicName
        {
            get => Topic?.Name;
        }

        private TopicMobile _Topic;
        public TopicMobile Topic
        {
            get => _Topic;
            set
            {
                if (Equals(_Topic, value)) return;
                _Topic = value;
                OnPropertyChanged("Topic");
                // Keeps the draft in step with the chosen topic. Clearing the selection writes 0,
                // which ValidateForm treats as missing. The draft has to exist here, unlike in the
                // wrapper setters, which check for null.
                HelpDesk.TopicMasterId = value?.MasterId ?? 0;
                OnPropertyChanged(nameof(TopicName));
            }
        }

        /// <summary>
        /// A plain field, so replacing it raises no change notice. Bindings see only the list
        /// filled in the constructor.
        /// </summary>
        public List<TopicMobile> AvailableTopics;

        #endregion

    }
}
