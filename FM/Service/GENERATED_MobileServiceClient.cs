/*
 * Exposes each remote operation of the mobile service as a method that builds a named command and
 * sends it through the RalsaRo.RPC base client. Every command starts from NewCommand, which stamps
 * it with the version and the RequestInfo given at construction, then adds the operation's own
 * arguments by name. Begin methods are callback based: the reply is handed to
 * BeginSendCommandBoxed, typed as the callback's parameter, and failures go to errorhandler with
 * an exception and an XML element. Async methods await SendCommandXmlAsync and read the Value out
 * of the reply's Response with the inherited serializer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FM.Service
{
	#region MobileServiceClient
	/// <summary>
	/// Methods come in two styles over one shared command builder. Several operations, such as
	/// GetBuildingUnrestricted, GetDrawingInfo and GetSignPositions, exist in both styles and send
	/// the same command name and arguments.
	/// </summary>
	public class MobileServiceClient : RalsaRo.RPC.BaseClient
	{
		/// <summary>
		/// Sent with every command's name. Because it is protected, a subclass that changes it
		/// changes the version of all commands built afterwards.
		/// </summary>
		protected int _version = 1;
		/// <summary>
		/// Set once by the constructor and added as the requestInfo argument of every command built
		/// by NewCommand.
		/// </summary>
		protected RequestInfo _requestInfo;
		public MobileServiceClient(RequestInfo requestInfo, string serviceurl) 
			: base(serviceurl)
		{
			_requestInfo = requestInfo;
        }
        
		protected RalsaRo.RPC.BaseClient.CommandBuilder NewCommand(string name)
		{
			// Each call returns a fresh builder, so arguments added for one request never carry
			// over into another. requestInfo is always the first argument, ahead of the
			// operation's own.
			return new RalsaRo.RPC.BaseClient.CommandBuilder(name, _version).AddArgument<RequestInfo>("requestInfo", _requestInfo);
        }
					
		/// <summary>
		/// Sends the whole work order as the workOrder argument; the callback receives the bool
		/// read from the reply.
		/// </summary>
		public void BeginAddInformationForWorkOrder(WorkOrderMobile workOrder, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("AddInformationForWorkOrder").AddArgument<WorkOrderMobile>("workOrder", workOrder), errorhandler, callback); 
		}
		/// <summary>
		/// Sends one time consumption record under the name timeConsumption; the reply is read as a
		/// bool.
		/// </summary>
		public void BeginAddTimeConsumptionForWorkOrder(TimeConsumptionMobile timeConsumption, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("AddTimeConsumptionForWorkOrder").AddArgument<TimeConsumptionMobile>("timeConsumption", timeConsumption), errorhandler, callback); 
		}
		/// <summary>
		/// Same shape as the other work order commands: the full WorkOrderMobile goes as workOrder
		/// and a bool comes back.
		/// </summary>
		public void BeginAssignToEmployeeForWorkOrder(WorkOrderMobile workOrder, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("AssignToEmployeeForWorkOrder").AddArgument<WorkOrderMobile>("workOrder", workOrder), errorhandler, callback); 
		}
		/// <summary>
		/// fileName goes as a simple argument and the raw bytes through the typed
		/// AddArgument&lt;byte[]&gt;, in that order; the reply is a bool.
		/// </summary>
		public void BeginBackupFile(string fileName, byte[] fileBytes, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("BackupFile").AddArgumentSimple("fileName", fileName).AddArgument<byte[]>("fileBytes", fileBytes), errorhandler, callback); 
		}
		/// <summary>
		/// Checks uniqueID within the building given by buildingBaseID, both as simple arguments;
		/// the reply is deserialized as BIMCheckResult.
		/// </summary>
		public void BeginCheckBIMUniqueID(int buildingBaseID, string uniqueID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<BIMCheckResult> callback)
		{
			 BeginSendCommandBoxed<BIMCheckResult>(NewCommand("CheckBIMUniqueID").AddArgumentSimple("buildingBaseID", buildingBaseID).AddArgumentSimple("uniqueID", uniqueID), errorhandler, callback); 
		}
		/// <summary>
		/// Takes no arguments beyond requestInfo, so the answer can depend only on what RequestInfo
		/// carries; the reply is a UserMobile.
		/// </summary>
		public void BeginCheckUserRights(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<UserMobile> callback)
		{
			 BeginSendCommandBoxed<UserMobile>(NewCommand("CheckUserRights"), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the whole reply is read as one AssetCacheData object.
		/// </summary>
		public void BeginGetAssetCacheData(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<AssetCacheData> callback)
		{
			 BeginSendCommandBoxed<AssetCacheData>(NewCommand("GetAssetCacheData"), errorhandler, callback); 
		}
		/// <summary>
		/// The filter is sent typed as AssetFilter, and the reply is a list of AssetListItem.
		/// GetAssetFolders takes the same filter but returns folders.
		/// </summary>
		public void BeginGetAssetFolderList(AssetFilter filter, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<AssetListItem>> callback)
		{
			 BeginSendCommandBoxed<List<AssetListItem>>(NewCommand("GetAssetFolderList").AddArgument<AssetFilter>("filter", filter), errorhandler, callback); 
		}
		/// <summary>
		/// Same AssetFilter argument as GetAssetFolderList, but the reply is read as a list of
		/// AssetFolder.
		/// </summary>
		public void BeginGetAssetFolders(AssetFilter filter, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<AssetFolder>> callback)
		{
			 BeginSendCommandBoxed<List<AssetFolder>>(NewCommand("GetAssetFolders").AddArgument<AssetFilter>("filter", filter), errorhandler, callback); 
		}
		/// <summary>
		/// One of three filter-item commands, with the help desk and work order variants, that send
		/// a list of master IDs and get a list of FilterItemRPC back.
		/// </summary>
		public void BeginGetBuildingPartFilterItems(List<int> masterIDs, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<FilterItemRPC>> callback)
		{
			 BeginSendCommandBoxed<List<FilterItemRPC>>(NewCommand("GetBuildingPartFilterItems").AddArgument<List<int>>("masterIDs", masterIDs), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the building and room master IDs as simple ints under those names; the reply is a
		/// list of AssetItem.
		/// </summary>
		public void BeginGetBuildingParts(int buildingMasterID, int roomMasterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<AssetItem>> callback)
		{
			 BeginSendCommandBoxed<List<AssetItem>>(NewCommand("GetBuildingParts").AddArgumentSimple("buildingMasterID", buildingMasterID).AddArgumentSimple("roomMasterID", roomMasterID), errorhandler, callback); 
		}
		/// <summary>
		/// masterID selects the building; the reply is a BuildingReport, the same type
		/// GetBuildingUnrestricted returns.
		/// </summary>
		public void BeginGetBuildingReport(int masterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<BuildingReport> callback)
		{
			 BeginSendCommandBoxed<BuildingReport>(NewCommand("GetBuildingReport").AddArgumentSimple("masterID", masterID), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments. The reply is wrapped in ResponseBuildings, the type
		/// GetBuildingsWithinRadiusAsync and GetBuildingsWithoutPolygonsAsync also return.
		/// </summary>
		public void BeginGetBuildings(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ResponseBuildings> callback)
		{
			 BeginSendCommandBoxed<ResponseBuildings>(NewCommand("GetBuildings"), errorhandler, callback); 
		}
		/// <summary>
		/// Callback form of GetBuildingUnrestrictedAsync: same command name and masterID argument,
		/// with the reply read as BuildingReport.
		/// </summary>
		public void BeginGetBuildingUnrestricted(int masterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<BuildingReport> callback)
		{
			 BeginSendCommandBoxed<BuildingReport>(NewCommand("GetBuildingUnrestricted").AddArgumentSimple("masterID", masterID), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is read as MobileCalbedexFmInstanceSettings.
		/// </summary>
		public void BeginGetCalbedexFmInstanceSettings(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<MobileCalbedexFmInstanceSettings> callback)
		{
			 BeginSendCommandBoxed<MobileCalbedexFmInstanceSettings>(NewCommand("GetCalbedexFmInstanceSettings"), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply comes back as one MobileContactPersons object.
		/// </summary>
		public void BeginGetContactPersons(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<MobileContactPersons> callback)
		{
			 BeginSendCommandBoxed<MobileContactPersons>(NewCommand("GetContactPersons"), errorhandler, callback); 
		}
		/// <summary>
		/// Takes a floor's master ID and returns DrawingInfo, the same type GetDrawingInfo returns
		/// for a drawing's master ID.
		/// </summary>
		public void BeginGetDefaultDrawingInfoForFloor(int floorMasterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<DrawingInfo> callback)
		{
			 BeginSendCommandBoxed<DrawingInfo>(NewCommand("GetDefaultDrawingInfoForFloor").AddArgumentSimple("floorMasterID", floorMasterID), errorhandler, callback); 
		}
		/// <summary>
		/// Sends a whole PreventivePlanMobile as plan and reads a plain string back.
		/// </summary>
		public void BeginGetDescriptionText(PreventivePlanMobile plan, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("GetDescriptionText").AddArgument<PreventivePlanMobile>("plan", plan), errorhandler, callback); 
		}
		/// <summary>
		/// Callback form of GetDrawingInfoAsync, with the same command name and drawingMasterID
		/// argument.
		/// </summary>
		public void BeginGetDrawingInfo(int drawingMasterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<DrawingInfo> callback)
		{
			 BeginSendCommandBoxed<DrawingInfo>(NewCommand("GetDrawingInfo").AddArgumentSimple("drawingMasterID", drawingMasterID), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is a list of MobileEstate.
		/// </summary>
		public void BeginGetEstates(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<MobileEstate>> callback)
		{
			 BeginSendCommandBoxed<List<MobileEstate>>(NewCommand("GetEstates"), errorhandler, callback); 
		}
		/// <summary>
		/// Same reply type as GetEstates under a different command name.
		/// </summary>
		public void BeginGetEstatesForRooms(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<MobileEstate>> callback)
		{
			 BeginSendCommandBoxed<List<MobileEstate>>(NewCommand("GetEstatesForRooms"), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is a list of FloorInfo.
		/// </summary>
		public void BeginGetFloors(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<FloorInfo>> callback)
		{
			 BeginSendCommandBoxed<List<FloorInfo>>(NewCommand("GetFloors"), errorhandler, callback); 
		}
		/// <summary>
		/// Help desk variant of the filter-item commands: a list of master IDs goes in and a list
		/// of FilterItemRPC comes out.
		/// </summary>
		public void BeginGetHelpDeskEntryFilterItems(List<int> masterIDs, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<FilterItemRPC>> callback)
		{
			 BeginSendCommandBoxed<List<FilterItemRPC>>(NewCommand("GetHelpDeskEntryFilterItems").AddArgument<List<int>>("masterIDs", masterIDs), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is a list of LayerFieldMobile.
		/// </summary>
		public void BeginGetHelpDeskLayerFields(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<LayerFieldMobile>> callback)
		{
			 BeginSendCommandBoxed<List<LayerFieldMobile>>(NewCommand("GetHelpDeskLayerFields"), errorhandler, callback); 
		}
		/// <summary>
		/// The object is named by its master ID and its type. The type goes through the typed
		/// AddArgument, as the enum-typed arguments in this client do.
		/// </summary>
		public void BeginGetLayerDataForObject(int objectMasterID, CalbedexFmObjectTypeEnum objectType, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<LayerDataPair>> callback)
		{
			 BeginSendCommandBoxed<List<LayerDataPair>>(NewCommand("GetLayerDataForObject").AddArgumentSimple("objectMasterID", objectMasterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is read as ResponseLayerConfiguration.
		/// </summary>
		public void BeginGetLayerfieldConfiguration(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ResponseLayerConfiguration> callback)
		{
			 BeginSendCommandBoxed<ResponseLayerConfiguration>(NewCommand("GetLayerfieldConfiguration"), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments. The reply is a list of LotMobile, like GetLotsForHelpDesk, which also
		/// sends a regionId.
		/// </summary>
		public void BeginGetLotsForFM(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<LotMobile>> callback)
		{
			 BeginSendCommandBoxed<List<LotMobile>>(NewCommand("GetLotsForFM"), errorhandler, callback); 
		}
		/// <summary>
		/// regionId is a simple int; the reply type matches GetLotsForFM.
		/// </summary>
		public void BeginGetLotsForHelpDesk(int regionId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<LotMobile>> callback)
		{
			 BeginSendCommandBoxed<List<LotMobile>>(NewCommand("GetLotsForHelpDesk").AddArgumentSimple("regionId", regionId), errorhandler, callback); 
		}
		/// <summary>
		/// Unlike the enum-typed objectType used elsewhere, objectType here is a plain int sent
		/// through AddArgumentSimple, and it comes before masterID.
		/// </summary>
		public void BeginGetObjectInfo(int objectType, int masterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ObjectInfo> callback)
		{
			 BeginSendCommandBoxed<ObjectInfo>(NewCommand("GetObjectInfo").AddArgumentSimple("objectType", objectType).AddArgumentSimple("masterID", masterID), errorhandler, callback); 
		}
		/// <summary>
		/// folderID is a simple int; the reply is read as ResponseOfflinePMFolder.
		/// </summary>
		public void BeginGetOfflinePMFolder(int folderID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ResponseOfflinePMFolder> callback)
		{
			 BeginSendCommandBoxed<ResponseOfflinePMFolder>(NewCommand("GetOfflinePMFolder").AddArgumentSimple("folderID", folderID), errorhandler, callback); 
		}
		/// <summary>
		/// Sends a ProductFilter as filter; the reply is a list of ProductListItem.
		/// </summary>
		public void BeginGetProductList(ProductFilter filter, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<ProductListItem>> callback)
		{
			 BeginSendCommandBoxed<List<ProductListItem>>(NewCommand("GetProductList").AddArgument<ProductFilter>("filter", filter), errorhandler, callback); 
		}
		/// <summary>
		/// Sends masterID and the typed objectType, in that order; the reply is a QrScanResult.
		/// </summary>
		public void BeginGetQrScanResult(int masterID, CalbedexFmObjectTypeEnum objectType, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<QrScanResult> callback)
		{
			 BeginSendCommandBoxed<QrScanResult>(NewCommand("GetQrScanResult").AddArgumentSimple("masterID", masterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType), errorhandler, callback); 
		}
		/// <summary>
		/// assetMasterID is a simple int; the reply is one AssetRelatedObjectsFolder.
		/// </summary>
		public void BeginGetRelatedObjectsForAsset(int assetMasterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<AssetRelatedObjectsFolder> callback)
		{
			 BeginSendCommandBoxed<AssetRelatedObjectsFolder>(NewCommand("GetRelatedObjectsForAsset").AddArgumentSimple("assetMasterID", assetMasterID), errorhandler, callback); 
		}
		/// <summary>
		/// Looks up a room by masterID and reads it as RoomMobile, the same type
		/// GetRoomUnrestrictedAsync returns.
		/// </summary>
		public void BeginGetRoomMobile(int masterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<RoomMobile> callback)
		{
			 BeginSendCommandBoxed<RoomMobile>(NewCommand("GetRoomMobile").AddArgumentSimple("masterID", masterID), errorhandler, callback); 
		}
		/// <summary>
		/// Looks up a room by masterID and reads the reply as RoomReport.
		/// </summary>
		public void BeginGetRoomReport(int masterID, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<RoomReport> callback)
		{
			 BeginSendCommandBoxed<RoomReport>(NewCommand("GetRoomReport").AddArgumentSimple("masterID", masterID), errorhandler, callback); 
		}
		/// <summary>
		/// All three placement IDs and pageNumber go as simple ints in this order, and pageNumber
		/// is passed through unchanged. The reply is read as RoomReportsResponse.
		/// </summary>
		public void BeginGetRoomReportsForPlacement(int estateMasterID, int buildingMasterID, int floorMasterID, int pageNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<RoomReportsResponse> callback)
		{
			 BeginSendCommandBoxed<RoomReportsResponse>(NewCommand("GetRoomReportsForPlacement").AddArgumentSimple("estateMasterID", estateMasterID).AddArgumentSimple("buildingMasterID", buildingMasterID).AddArgumentSimple("floorMasterID", floorMasterID).AddArgumentSimple("pageNumber", pageNumber), errorhandler, callback); 
		}
		/// <summary>
		/// Same arguments, order and reply type as GetRoomReportsForPlacement, under the help desk
		/// command name.
		/// </summary>
		public void BeginGetRoomReportsForPlacementHelpDesk(int estateMasterID, int buildingMasterID, int floorMasterID, int pageNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<RoomReportsResponse> callback)
		{
			 BeginSendCommandBoxed<RoomReportsResponse>(NewCommand("GetRoomReportsForPlacementHelpDesk").AddArgumentSimple("estateMasterID", estateMasterID).AddArgumentSimple("buildingMasterID", buildingMasterID).AddArgumentSimple("floorMasterID", floorMasterID).AddArgumentSimple("pageNumber", pageNumber), errorhandler, callback); 
		}
		/// <summary>
		/// Callback form of GetSignPositionsAsync.
		/// </summary>
		public void BeginGetSignPositions(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<SignPosition>> callback)
		{
			 BeginSendCommandBoxed<List<SignPosition>>(NewCommand("GetSignPositions"), errorhandler, callback); 
		}
		/// <summary>
		/// No own arguments; the reply is a list of TopicMobile, as for GetTopicsNew.
		/// </summary>
		public void BeginGetTopicsHelpdesk(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<TopicMobile>> callback)
		{
			 BeginSendCommandBoxed<List<TopicMobile>>(NewCommand("GetTopicsHelpdesk"), errorhandler, callback); 
		}
		/// <summary>
		/// Same reply type as GetTopicsHelpdesk, under another command name.
		/// </summary>
		public void BeginGetTopicsNew(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<TopicMobile>> callback)
		{
			 BeginSendCommandBoxed<List<TopicMobile>>(NewCommand("GetTopicsNew"), errorhandler, callback); 
		}
		/// <summary>
		/// Work order variant of the filter-item commands.
		/// </summary>
		public void BeginGetWorkOrderFilterItems(List<int> masterIDs, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<FilterItemRPC>> callback)
		{
			 BeginSendCommandBoxed<List<FilterItemRPC>>(NewCommand("GetWorkOrderFilterItems").AddArgument<List<int>>("masterIDs", masterIDs), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the error text as a simple string argument; the reply is a bool.
		/// </summary>
		public void BeginLogClientError(string error, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("LogClientError").AddArgumentSimple("error", error), errorhandler, callback); 
		}
		/// <summary>
		/// auth is sent as a simple string after requestInfo; the reply is the UserMobile type that
		/// CheckUserRights also returns.
		/// </summary>
		public void BeginLoginWithIdAuth(string auth, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<UserMobile> callback)
		{
			 BeginSendCommandBoxed<UserMobile>(NewCommand("LoginWithIdAuth").AddArgumentSimple("auth", auth), errorhandler, callback); 
		}
		/// <summary>
		/// Sends masterID, the typed objectType and isInternal in that order; the reply is a
		/// string.
		/// </summary>
		public void BeginPrintPdfReport(int masterID, CalbedexFmObjectTypeEnum objectType, bool isInternal, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("PrintPdfReport").AddArgumentSimple("masterID", masterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType).AddArgumentSimple("isInternal", isInternal), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the full work order as workOrder and gets a bool reply.
		/// </summary>
		public void BeginSendMessageForWorkOrder(WorkOrderMobile workOrder, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("SendMessageForWorkOrder").AddArgument<WorkOrderMobile>("workOrder", workOrder), errorhandler, callback); 
		}
		/// <summary>
		/// The update commands from here on share one shape: a single typed object under its own
		/// name and a bool reply.
		/// </summary>
		public void BeginUpdateAsset(AssetMobile asset, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateAsset").AddArgument<AssetMobile>("asset", asset), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the BuildingInfo under the name building.
		/// </summary>
		public void BeginUpdateBuilding(BuildingInfo building, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateBuilding").AddArgument<BuildingInfo>("building", building), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the MeasurementMobile under the name measurement.
		/// </summary>
		public void BeginUpdateEnergyMeasurement(MeasurementMobile measurement, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateEnergyMeasurement").AddArgument<MeasurementMobile>("measurement", measurement), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the ImageRegistrationMobile under the name imageRegistration.
		/// </summary>
		public void BeginUpdateImageRegistration(ImageRegistrationMobile imageRegistration, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateImageRegistration").AddArgument<ImageRegistrationMobile>("imageRegistration", imageRegistration), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the RoomMobile under the name room.
		/// </summary>
		public void BeginUpdateRoom(RoomMobile room, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateRoom").AddArgument<RoomMobile>("room", room), errorhandler, callback); 
		}
		/// <summary>
		/// Sends the HelpDeskMobile under the name helpDesk.
		/// </summary>
		public void BeginUpdateHelpDesk(HelpDeskMobile helpDesk, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateHelpDesk").AddArgument<HelpDeskMobile>("helpDesk", helpDesk), errorhandler, callback); 
		}
		/// <summary>
		/// Called by TicketAction.Process on two clients in turn. The ticket is sent with the
		/// Action that the TicketAction constructor set on it.
		/// </summary>
		public void BeginUpdateTicket(TicketMobile ticket, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateTicket").AddArgument<TicketMobile>("ticket", ticket), errorhandler, callback); 
		}
		/// <summary>
		/// The work order counterpart of UpdateTicket.
		/// </summary>
		public void BeginUpdateWorkOrder(WorkOrderMobile workOrder, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("UpdateWorkOrder").AddArgument<WorkOrderMobile>("workOrder", workOrder), errorhandler, callback); 
		}

        /// <summary>
        /// The async methods from here on take no callbacks. Any exception thrown by the send or by
        /// reading the value faults the returned task, and the result is the Response's Value cast
        /// to the declared type.
        /// </summary>
        async public Task<AssetReport> GetAssetReportAsync(int masterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetAssetReport").AddArgumentSimple("masterID", masterID));
			return (AssetReport)serializer.GetValue(typeof(AssetReport), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// filters is sent as a typed list and orderBy as a typed enum; the reply is a list of
        /// BuildingDocumentInfo.
        /// </summary>
        async public Task<List<BuildingDocumentInfo>> GetBuildingDocumentsAsync(List<RPC_DocumentFilter> filters, AttributeNameEnum orderBy)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingDocuments").AddArgument<List<RPC_DocumentFilter>>("filters", filters).AddArgument<AttributeNameEnum>("orderBy", orderBy));
			return (List<BuildingDocumentInfo>)serializer.GetValue(typeof(List<BuildingDocumentInfo>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Looks up a building by master ID and reads the reply as BuildingPageInfo.
        /// </summary>
        async public Task<BuildingPageInfo> GetBuildingPageInfoAsync(int buildingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingPageInfo").AddArgumentSimple("buildingMasterID", buildingMasterID));
			return (BuildingPageInfo)serializer.GetValue(typeof(BuildingPageInfo), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// regionId is a simple int; the reply is a plain list of BuildingInfo rather than a
        /// ResponseBuildings wrapper.
        /// </summary>
        async public Task<List<BuildingInfo>> GetBuildingsForHelpDeskAsync(int regionId)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingsForHelpDesk").AddArgumentSimple("regionId", regionId));
			return (List<BuildingInfo>)serializer.GetValue(typeof(List<BuildingInfo>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Latitude and longitude go as simple doubles and the radius as whole meters; the reply is
        /// ResponseBuildings.
        /// </summary>
        async public Task<ResponseBuildings> GetBuildingsWithinRadiusAsync(double latitude, double longitude, int radiusInMeters)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingsWithinRadius").AddArgumentSimple("latitude", latitude).AddArgumentSimple("longitude", longitude).AddArgumentSimple("radiusInMeters", radiusInMeters));
			return (ResponseBuildings)serializer.GetValue(typeof(ResponseBuildings), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// No own arguments; same ResponseBuildings reply as GetBuildings.
        /// </summary>
        async public Task<ResponseBuildings> GetBuildingsWithoutPolygonsAsync()
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingsWithoutPolygons"));
			return (ResponseBuildings)serializer.GetValue(typeof(ResponseBuildings), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Awaitable form of BeginGetBuildingUnrestricted.
        /// </summary>
        async public Task<BuildingReport> GetBuildingUnrestrictedAsync(int masterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetBuildingUnrestricted").AddArgumentSimple("masterID", masterID));
			return (BuildingReport)serializer.GetValue(typeof(BuildingReport), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// masterID is a simple int; the reply is read as RPC_ClassificationSettings.
        /// </summary>
        async public Task<RPC_ClassificationSettings> GetClassificationSettingsAsync(int masterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetClassificationSettings").AddArgumentSimple("masterID", masterID));
			return (RPC_ClassificationSettings)serializer.GetValue(typeof(RPC_ClassificationSettings), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<int> GetDefaultTimeAccountMobileMasterIDAsync(int workOrderMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetDefaultTimeAccountMobileMasterID").AddArgumentSimple("workOrderMasterID", workOrderMasterID));
			// The reply is unboxed to int, so GetValue must yield a boxed int for the cast to
			// succeed.
			return (int)serializer.GetValue(typeof(int), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Looks up a building by master ID; the reply is a list of DrawingHierarchyItem.
        /// </summary>
        async public Task<List<DrawingHierarchyItem>> GetDrawingHierarchyForBuildingAsync(int buildingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetDrawingHierarchyForBuilding").AddArgumentSimple("buildingMasterID", buildingMasterID));
			return (List<DrawingHierarchyItem>)serializer.GetValue(typeof(List<DrawingHierarchyItem>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Help desk variant with the same argument and reply type.
        /// </summary>
        async public Task<List<DrawingHierarchyItem>> GetDrawingHierarchyForBuildingForHelpDeskAsync(int buildingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetDrawingHierarchyForBuildingForHelpDesk").AddArgumentSimple("buildingMasterID", buildingMasterID));
			return (List<DrawingHierarchyItem>)serializer.GetValue(typeof(List<DrawingHierarchyItem>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Awaitable form of BeginGetDrawingInfo.
        /// </summary>
        async public Task<DrawingInfo> GetDrawingInfoAsync(int drawingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetDrawingInfo").AddArgumentSimple("drawingMasterID", drawingMasterID));
			return (DrawingInfo)serializer.GetValue(typeof(DrawingInfo), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Looks up a drawing by master ID; the reply is a list of SignPosition, the type
        /// GetSignPositions returns without arguments.
        /// </summary>
        async public Task<List<SignPosition>> GetFloorPlanLabelsAsync(int drawingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetFloorPlanLabels").AddArgumentSimple("drawingMasterID", drawingMasterID));
			return (List<SignPosition>)serializer.GetValue(typeof(List<SignPosition>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Help desk variant of GetFloorPlanLabelsAsync.
        /// </summary>
        async public Task<List<SignPosition>> GetFloorPlanLabelsHelpdeskAsync(int drawingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetFloorPlanLabelsHelpdesk").AddArgumentSimple("drawingMasterID", drawingMasterID));
			return (List<SignPosition>)serializer.GetValue(typeof(List<SignPosition>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// No own arguments; the reply is read as ResponseOrganisationStructure.
        /// </summary>
        async public Task<ResponseOrganisationStructure> GetOrganisationStructureAsync()
		{
			var data = await SendCommandXmlAsync(NewCommand("GetOrganisationStructure"));
			return (ResponseOrganisationStructure)serializer.GetValue(typeof(ResponseOrganisationStructure), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Sends masterID and the typed objectType; the reply is read as ResponsePMReport.
        /// </summary>
        async public Task<ResponsePMReport> GetPMReportAsync(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetPMReport").AddArgumentSimple("masterID", masterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType));
			return (ResponsePMReport)serializer.GetValue(typeof(ResponsePMReport), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Looks up a drawing by master ID; the reply is read as GetRoomPolygonMeshResult.
        /// </summary>
        async public Task<GetRoomPolygonMeshResult> GetRoomPolygonMeshAsync(int drawingMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetRoomPolygonMesh").AddArgumentSimple("drawingMasterID", drawingMasterID));
			return (GetRoomPolygonMeshResult)serializer.GetValue(typeof(GetRoomPolygonMeshResult), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Looks up a room by master ID and reads it as RoomMobile.
        /// </summary>
        async public Task<RoomMobile> GetRoomUnrestrictedAsync(int masterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetRoomUnrestricted").AddArgumentSimple("masterID", masterID));
			return (RoomMobile)serializer.GetValue(typeof(RoomMobile), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Awaitable form of BeginGetSignPositions.
        /// </summary>
        async public Task<List<SignPosition>> GetSignPositionsAsync()
		{
			var data = await SendCommandXmlAsync(NewCommand("GetSignPositions"));
			return (List<SignPosition>)serializer.GetValue(typeof(List<SignPosition>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// No own arguments; the reply is a list of TimeAccountMobile.
        /// </summary>
        async public Task<List<TimeAccountMobile>> GetTimeAccountMobilesAsync()
		{
			var data = await SendCommandXmlAsync(NewCommand("GetTimeAccountMobiles"));
			return (List<TimeAccountMobile>)serializer.GetValue(typeof(List<TimeAccountMobile>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// folderID is a simple int; the reply is a list of WorkOrderCompactItem, while
        /// GetWorkOrderFoldersAsync returns the folders themselves.
        /// </summary>
        async public Task<List<WorkOrderCompactItem>> GetWorkOrderFolderAsync(int folderID)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetWorkOrderFolder").AddArgumentSimple("folderID", folderID));
			return (List<WorkOrderCompactItem>)serializer.GetValue(typeof(List<WorkOrderCompactItem>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// No own arguments; the reply is read as one WorkOrderFolders object.
        /// </summary>
        async public Task<WorkOrderFolders> GetWorkOrderFoldersAsync()
		{
			var data = await SendCommandXmlAsync(NewCommand("GetWorkOrderFolders"));
			return (WorkOrderFolders)serializer.GetValue(typeof(WorkOrderFolders), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// HistoryPage calls this with a QR object's MasterID and ObjectType, and the returned list
        /// becomes that page's items.
        /// </summary>
        async public Task<List<WorkOrderListItem>> GetWorkOrderHistoryAsync(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetWorkOrderHistory").AddArgumentSimple("masterID", masterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType));
			return (List<WorkOrderListItem>)serializer.GetValue(typeof(List<WorkOrderListItem>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Takes the same masterID and objectType pair; the reply is unboxed to bool.
        /// </summary>
        async public Task<bool> PrepareReportAsync(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			var data = await SendCommandXmlAsync(NewCommand("PrepareReport").AddArgumentSimple("masterID", masterID).AddArgument<CalbedexFmObjectTypeEnum>("objectType", objectType));
			return (bool)serializer.GetValue(typeof(bool), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Both IDs go as simple ints; the reply is read as a string.
        /// </summary>
        async public Task<string> SetBuildingPhotoFavoriteAsync(int buildingMasterID, int photoMasterID)
		{
			var data = await SendCommandXmlAsync(NewCommand("SetBuildingPhotoFavorite").AddArgumentSimple("buildingMasterID", buildingMasterID).AddArgumentSimple("photoMasterID", photoMasterID));
			return (string)serializer.GetValue(typeof(string), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// The reply is discarded: the task completes when the send completes, and it returns no
        /// value to the caller.
        /// </summary>
        async public Task UpdateBuildingPhotoAsync(int buildingMasterID, MobilePhoto photo)
		{
			await SendCommandXmlAsync(NewCommand("UpdateBuildingPhoto").AddArgumentSimple("buildingMasterID", buildingMasterID).AddArgument<MobilePhoto>("photo", photo));
		}
    }
	#endregion
}
