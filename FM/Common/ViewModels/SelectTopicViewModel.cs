/*
 * Builds the searchable list of topics a user can pick for a location, marking each topic
 * selectable or not. Each constructor calls Init first, then fills Placement (and QrObject for QR
 * codes) and derives topics from Caching.TopicCache through PlacementChanged or SetTopics.
 * SetTopics decides IsSelectable from what is selected (room, asset, lot, GPS position or
 * building), sorts by SortOrder and passes the list to SetCollectionFromList. For a QR object
 * while online, a service call later replaces QrObject and recomputes the topics, with IsBusy set
 * around it. The header texts are computed from Placement on each read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;
using RalsaRo.Geometry2D;
using FM.Controls.PlacementControl;
using FM.Database;
using FM.Service;
using Plugin.Connectivity;

namespace FM.Common.ViewModels
{
    public class SelectTopicViewModel : ViewModelSearchable<SelectableTopicMobile>
    {
        #region Events

        /// <summary>
        /// Init creates each command so that executing it raises the matching event with null
        /// arguments; the handler is read at invoke time, so views may subscribe after
        /// construction.
        /// </summary>
        public ICommand InfoButtonClickCommand
        {
            get => _infoButtonClickCommand;
            private set
            {
                if (Equals(_infoButtonClickCommand, value))
                {
                    return;
                }
                _infoButtonClickCommand = value;
                OnPropertyChanged(nameof(InfoButtonClickCommand));
            }
        }

        public event EventHandler InfoButtonClickHandler;

        public ICommand HistoryButtonClickCommand
        {
            get => _historyButtonClickCommand;
            private set
            {
                if (Equals(_historyButtonClickCommand, value))
                {
                    return;
                }
                _historyButtonClickCommand = value;
                OnPropertyChanged(nameof(HistoryButtonClickCommand));
            }
        }

        public event EventHandler HistoryButtonClickHandler;


        public ICommand BuildingClickCommand
        {
            get => _buildingClickCommand;
            private set
            {
                if (Equals(_buildingClickCommand, value))
                {
                    return;
                }
                _buildingClickCommand = value;
                OnPropertyChanged(nameof(BuildingClickCommand));
            }
        }

        public event EventHandler BuildingClickHandler;

        #endregion

        #region Render-related properties

        public bool IsBeforeReportingPage
        {
            get => _isBeforeReportingPage;
            set
            {
                if (_isBeforeReportingPage == value)
                {
                    return;
                }
                _isBeforeReportingPage = value;
                OnPropertyChanged(nameof(IsBeforeReportingPage));
            }
        }

        /// <summary>
        /// Derived from QrObject, so the QrObject setter raises the notification for it.
        /// </summary>
        public bool IsQrObject => QrObject != null;

        /// <summary>
        /// Read from Settings on every access; this class raises no change notification for it.
        /// </summary>
        public bool ShowInfoButton => Settings.IncludeExtendedInfo;

        /// <summary>
        /// These three header texts are recomputed on every read but are notified only when the
        /// Placement instance is replaced, not when its members change, as the constructors do with
        /// Placement.SelectedLot.
        /// </summary>
        public string PrimaryInfo => GetLocationName();

        public string SecondaryInfo => GetSecondaryInfomation();

        public string TertiaryInfo => GetTertiaryInfomation();

        /// <summary>
        /// The building's address wins; otherwise a localized "Lot" label is prefixed to the lot
        /// name; with neither, an empty string.
        /// </summary>
        string GetSecondaryInfomation()
        {
            if (Placement.SelectedBuilding != null)
                return Placement.SelectedBuilding.Address;
            else if (Placement.SelectedLot != null)
                return L.T("Lot") + ": " + Placement.SelectedLot.Name;

            return "";
        }

        /// <summary>
        /// Joins estate and location names with " - ", taking them from the building when one is
        /// selected, else from the lot.
        /// </summary>
        string GetTertiaryInfomation()
        {
            if (Placement.SelectedBuilding != null)
                return Placement.SelectedBuilding.EstateName + " - " + Placement.SelectedBuilding.LocationName;
            else if (Placement.SelectedLot != null)
                return Placement.SelectedLot.EstateName + " - " + Placement.SelectedLot.LocationName;

            return "";
        }

        /// <summary>
        /// Building name first, then coordinates in invariant culture (latitude 59.5, longitude
        /// 18.25 gives "59.5, 18.25"), then the lot name. With a latitude but no longitude the lot
        /// branch is also skipped, so the result is empty.
        /// </summary>
        string GetLocationName()
        {
            if (Placement.SelectedBuilding != null)
                return Placement.SelectedBuilding.Name;

            else if (Placement.Latitude.HasValue && Placement.Longitude.HasValue)
                return Placement.Latitude.Value.ToString(CultureInfo.InvariantCulture) + ", " + Placement.Longitude.Value.ToString(CultureInfo.InvariantCulture);

            else if (!Placement.Latitude.HasValue && Placement.SelectedLot != null)
                return Placement.SelectedLot.Name;

            return "";
        }

        ICommand _infoButtonClickCommand;
        ICommand _historyButtonClickCommand;
        ICommand _buildingClickCommand;
        bool _isBeforeReportingPage;
        Models.QRObject _qrObject;
        /// <summary>
        /// Starts as an empty Placement so constructors can set its members directly without a null
        /// check.
        /// </summary>
        Placement _Placement = new Placement();

        public Models.QRObject QrObject
        {
            get => _qrObject;
            set
            {
                if (Equals(_qrObject, value))
                {
                    return;
                }
                _qrObject = value;
                // IsQrObject is raised together with QrObject because it is derived from it.
                OnPropertyChanged(nameof(IsQrObject));
                OnPropertyChanged(nameof(QrObject));
            }
        }

        public Placement Placement
        {
            get => _Placement;
            set
            {
                if (Equals(_Placement, value))
                {
                    return;
                }
                _Placement = value;
                OnPropertyChanged(nameof(PrimaryInfo));
                OnPropertyChanged(nameof(SecondaryInfo));
                OnPropertyChanged(nameof(TertiaryInfo));
                OnPropertyChanged(nameof(Placement));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// X becomes Latitude and Y becomes Longitude. A lot yields that lot's topics, a location
        /// without a lot yields topics of all lots, and with neither no topics are set.
        /// </summary>
        public SelectTopicViewModel(Double2? location, Caching.Lot lot, bool isBeforeReportingPage)
        {
            Init(isBeforeReportingPage);
            Placement.SelectedLot = lot;

            if (location.HasValue)
            {
                Placement.Latitude = location.Value.X;
                Placement.Longitude = location.Value.Y;
            }

            if (lot != null)
            {
                SetTopics(Caching.TopicCache.Instance.GetTopics(lot));
            }
            else if (location.HasValue)
            {
                SetTopics(Caching.TopicCache.Instance.GetTopicsForAllLots());
            }
        }

        /// <summary>
        /// A null lot falls back to the topics of all lots.
        /// </summary>
        public SelectTopicViewModel(Caching.Lot lot, bool isBeforeReportingPage)
        {
            Init(isBeforeReportingPage);
            Placement.SelectedLot = lot;

            SetTopics((lot != null) ?
                                    Caching.TopicCache.Instance.GetTopics(lot) :
                                    Caching.TopicCache.Instance.GetTopicsForAllLots());
        }

        /// <summary>
        /// Synthesizes a version 2 room QR object from the cached room. Topics come only from the
        /// building's AvailableTopicMasterIds, without the room-topic merge that PlacementChanged
        /// performs.
        /// </summary>
        public SelectTopicViewModel(int roomMasterID, Caching.Building building, bool isBeforeReportingPage)
        {
            Init(isBeforeReportingPage);
            var room = Rooms.Caching.RoomReportCache.Instance.GetRoom(roomMasterID);
            QrObject = new Models.QRObject
            {
                MasterID = roomMasterID,
                ObjectType = CalbedexFmObjectTypeEnum.Room,
                BuildingMasterId = building.MasterID,
                RoomName = room.RoomName,
                RoomCategory = room.CategoryText,
                Building = building,
                QRCodeVersion = 2
            };

            Placement.SelectedRoom = room;
            Placement.SelectedBuilding = building;
            SetTopics(Caching.TopicCache.Instance.GetTopics(building.AvailableTopicMasterIds));
        }

        /// <summary>
        /// Copies the caller's fields into a fresh Placement, so member assignments made here do
        /// not alter the caller's object.
        /// </summary>
        public SelectTopicViewModel(Placement placement, bool isBeforeReportingPage)
        {
            Init(isBeforeReportingPage);
            Placement = new Placement
            {
                PlacementDescription = placement.PlacementDescription,
                DrawingMasterID = placement.DrawingMasterID,
                FloorMasterID = placement.FloorMasterID,
                RelatedBuildingMasterID = placement.RelatedBuildingMasterID,
                RelatedAssetMasterID = placement.RelatedAssetMasterID,
                RelatedLotMasterID = placement.RelatedLotMasterID,
                RelatedRoomMasterID = placement.RelatedRoomMasterID,
                Latitude = placement.Latitude,
                Longitude = placement.Longitude,
                MapX = placement.MapX,
                MapY = placement.MapY,
                SelectedAsset = placement.SelectedAsset,
                SelectedBuilding = placement.SelectedBuilding,
                SelectedDrawingPosition = placement.SelectedDrawingPosition,
                SelectedGpsPosition = placement.SelectedGpsPosition,
                SelectedFloor = placement.SelectedFloor,
                SelectedLot = placement.SelectedLot,
                SelectedRoom = placement.SelectedRoom,
            };

            // The same instance is passed back, so the Placement setter returns early and only the
            // topics are recomputed; the notifications came from the assignment above.
            PlacementChanged(Placement);
        }

        /// <summary>
        /// With a QR object, the building is resolved in priority order: a copy of the QR's own
        /// Building, then a cache lookup when BuildingMasterId is positive, then the building
        /// argument.
        /// </summary>
        public SelectTopicViewModel(Models.QRObject qr, Caching.Building building, bool isBeforeReportingPage)
        {
            Init(isBeforeReportingPage);
            if (qr != null)
            {
                QrObject = qr;

                if (QrObject.Building != null)
                {
                    Placement.SelectedBuilding = new Caching.Building(QrObject.Building);
                }
                else if (QrObject.BuildingMasterId > 0)
                {
                    Placement.SelectedBuilding = Caching.BuildingCache.Instance.GetBuilding(QrObject.BuildingMasterId);
                }
                else if (building != null)
                {
                    Placement.SelectedBuilding = building;
                }

                // Online with account info loaded, cached topics are shown at once and refreshed
                // when the service answers; otherwise only the cached topics are used.
                if (CrossConnectivity.Current.IsConnected && Settings.HasAccountInfoBeenLoaded)
                {
                    SetTopics(Caching.TopicCache.Instance.GetTopics(QrObject.ToCommonQRObject()));
                    IsBusy = true;

                    // Master ID and type are read before the call so the request uses the current
                    // QR object's values.
                    var masterID = QrObject.MasterID;
                    var objectType = (int) QrObject.ObjectType;
                    try
                    {
                        // Both callbacks re-run SetTopics and clear IsBusy; ObjectInfoReceived
                        // first replaces QrObject with the service data.
                        Service.WS.S.BeginGetObjectInfo(objectType, masterID, (e, x) =>
                        {
                            SetTopics(Caching.TopicCache.Instance.GetTopics(QrObject.ToCommonQRObject()));
                            IsBusy = false;
                        }, ObjectInfoReceived);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    SetTopics(Caching.TopicCache.Instance.GetTopics(QrObject.ToCommonQRObject()));
                }
            }
            else if (building != null)
            {
                Placement.SelectedBuilding = building;
                PlacementChanged(Placement);
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// For a building, topics are merged in order: building topics, then topics of all its
        /// rooms, then the selected room's topics, without duplicates. Otherwise the lot's topics
        /// or, for a GPS position, the topics of all lots are used; with none of these the list is
        /// left unchanged.
        /// </summary>
        public void PlacementChanged(Placement placement)
        {
            Placement = placement;
            if (Placement.SelectedBuilding != null)
            {
                var topics = new List<TopicMobile>();

                var buildingTopics = Caching.TopicCache.Instance.GetTopics(Placement.SelectedBuilding.AvailableTopicMasterIds);
                AppendTopics(topics, buildingTopics);

                if (placement.SelectedBuilding.ContainsRooms)
                {
                    var roomTopics = Caching.TopicCache.Instance
                                                       .GetTopicsForAllRooms(Placement.SelectedBuilding.MasterID);
                    AppendTopics(topics, roomTopics);
                    if (Placement.SelectedRoom != null)
                    {
                        var selectedRoomTopics = Caching.TopicCache.Instance.GetTopics(Placement.SelectedRoom);
                        AppendTopics(topics, selectedRoomTopics);
                    }
                }
                SetTopics(topics);
            }
            else if (Placement.SelectedLot != null)
            {
                SetTopics(Caching.TopicCache.Instance.GetTopics(Placement.SelectedLot));
            }
            else if (Placement.SelectedGpsPosition != null)
            {
                SetTopics(Caching.TopicCache.Instance.GetTopicsForAllLots());
            }
        }

        /// <summary>
        /// Duplicates are judged with List.Contains, that is, the element type's Equals; order is
        /// kept. Current [A, B] plus new [B, C] gives [A, B, C].
        /// </summary>
        public void AppendTopics(List<TopicMobile> currentTopics, List<TopicMobile> newTopics)
        {
            foreach (var topic in newTopics)
            {
                if (!currentTopics.Contains(topic))
                {
                    currentTopics.Add(topic);
                }
            }
        }

        /// <summary>
        /// A null list is treated as empty.
        /// </summary>
        public void SetTopics(List<TopicMobile> topics)
        {
            if (topics == null)
            {
                topics = new List<TopicMobile>();
            }

            // A room counts as selected via Placement or a room QR code; an asset counts as
            // selected via Placement or a building-part QR code.
            bool roomSelected = Placement.SelectedRoom != null || (QrObject?.ObjectType == CalbedexFmObjectTypeEnum.Room);

            bool assetSelected = Placement.SelectedAsset != null ||
                                 (QrObject?.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart);

            var ret = new List<SelectableTopicMobile>();

            // For a building-part QR code a topic is selectable when it has no room relation, has
            // an asset relation, or a room is selected. A room-only topic with
            // Placement.SelectedRoom null is therefore not selectable, because the QR type here is
            // not Room.
            if (QrObject?.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
            {
                ret = topics
                .Where(t => t != null)
                .Select(t => new SelectableTopicMobile(t, !t.HasRoomRelation || t.HasAssetRelation || roomSelected))
                .ToList();
            }
            else if (Placement.SelectedGpsPosition != null || Placement.SelectedLot != null)
            {
                // A GPS position or lot makes every non-null topic selectable.
                ret = topics
                .Where(t => t != null)
                .Select(t => new SelectableTopicMobile(t, true))
                .ToList();
            }
            else
            {
                // Here a topic is selectable through a building relation, a room relation with a
                // room selected, or an asset relation with an asset selected. A room-only topic in
                // a plain building context is shown but not selectable.
                foreach (var t in topics)
                {
                    var visible = t.HasBuildingRelation || (t.HasRoomRelation && roomSelected) ||
                                  (assetSelected && t.HasAssetRelation);
                    ret.Add(new SelectableTopicMobile(t, visible));
                }
            }
            // LINQ OrderBy is stable, so topics with equal SortOrder keep their merge order.
            ret = ret.OrderBy(t => t.SortOrder).ToList();

            SetCollectionFromList(ret);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Called first by every constructor so that the commands and ordering exist before topics
        /// are set.
        /// </summary>
        void Init(bool isBeforeReportingPage)
        {
            IsBeforeReportingPage = isBeforeReportingPage;
            PageTitle = L.T("Select topic");

            InfoButtonClickCommand = new ClickCommand(() => { InfoButtonClickHandler?.Invoke(this, null); });

            HistoryButtonClickCommand = new ClickCommand(() => { HistoryButtonClickHandler?.Invoke(this, null); });

            BuildingClickCommand = new ClickCommand(() => { BuildingClickHandler?.Invoke(this, null); });

            OrderBy = SortType.OriginalOrder;
        }

        /// <summary>
        /// Builds a new QR object from the service data; the previous QrObject's Building is not
        /// carried over, while Placement.SelectedBuilding is left unchanged.
        /// </summary>
        void ObjectInfoReceived(ObjectInfo result)
        {
            var qrObject = new Models.QRObject
            {
                QRCodeVersion = result.QRCodeVersion,
                ObjectType = (CalbedexFmObjectTypeEnum) result.CalbedexFmObjectType,
                MasterID = result.MasterID,
                BuildingMasterId = result.BuildingMasterId,
                AvailableTopicMasterIds = result.AvailableTopicMasterIds,
                ClassificationMasterID = result.ClassificationMasterID,
                ClassificationName = result.ClassificationName,
                AssetLabel = result.AssetLabel,
                RoomCategory = result.RoomCategory,
                RoomName = result.RoomName
            };
            QrObject = qrObject;
            SetTopics(Caching.TopicCache.Instance.GetTopics(QrObject.ToCommonQRObject()));
            IsBusy = false;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// An item matches when CalbedexUtil.ContainsWords accepts the search string against the
        /// topic name.
        /// </summary>
        protected override bool IncludeItem(string searchString, SelectableTopicMobile item)
        {
            return CalbedexUtil.ContainsWords(searchString, item.Topic.Name);
        }

        protected override string GetOrderByString(SelectableTopicMobile item)
        {
            return item.Topic.Name;
        }

        protected override int GetOrderByInteger(SelectableTopicMobile item)
        {
            return item.Topic.SortOrder;
        }

        #endregion
    }
}
