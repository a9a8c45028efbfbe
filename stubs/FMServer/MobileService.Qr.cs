// Stands in for the Calbedex FM MobileService, QR codes: a scanned code's object (room, building or asset) resolved with
// the topics it can be reported on and what the user may do with it.
using System.Collections.Generic;
using System.Linq;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		public QrScanResult GetQrScanResult(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			var info = HelpdeskInfo(objectType, masterID);
			var actions = new List<QrActionEnum>();
			if (IsAsset(info.ObjectType) && (me.HasBuildingParts || me.IsExternalMobileUser))
				actions.Add(QrActionEnum.AddAssetToList);
			if (me.HasHelpdeskAccess || me.AllowEditHelpDesk || me.AllowEditPreventiveMaintenance)
				actions.Add(QrActionEnum.RegisterHelpdesk);
			if (me.AllowEditPreventiveMaintenance && !me.IsExternalMobileUser)
				actions.Add(QrActionEnum.Workorder);
			return new QrScanResult { Actions = actions, HelpdeskObject = info };
		}

		public ObjectInfo GetObjectInfo(int objectType, int masterID)
		{
			var info = HelpdeskInfo((CalbedexFmObjectTypeEnum)objectType, masterID);
			return new ObjectInfo
			{
				MasterID = info.MasterID, CalbedexFmObjectType = (int)info.ObjectType, AvailableTopicMasterIds = info.AvailableTopicMasterIds,
				BuildingMasterId = info.BuildingMasterId, QRCodeVersion = 2, ClassificationMasterID = info.ClassificationMasterID,
				ClassificationName = info.ClassificationName, AssetLabel = info.AssetLabel, RoomCategory = info.RoomCategory, RoomName = info.RoomName
			};
		}

		static bool IsAsset(CalbedexFmObjectTypeEnum type) => type == CalbedexFmObjectTypeEnum.BP_BuildingPart || type == CalbedexFmObjectTypeEnum.BuildingPart || type == CalbedexFmObjectTypeEnum.Asset;

		HelpdeskObjectInfo HelpdeskInfo(CalbedexFmObjectTypeEnum type, int masterID)
		{
			if (IsAsset(type))
			{
				var asset = c.Asset(masterID);
				var classification = c.Classifications.FirstOrDefault(x => x.MasterID == asset.ClassificationMasterID);
				return new HelpdeskObjectInfo
				{
					ObjectType = CalbedexFmObjectTypeEnum.BP_BuildingPart, MasterID = asset.MasterID, BuildingMasterId = asset.RelatedBuildingMasterID,
					AvailableTopicMasterIds = TopicsFor(CalbedexFmObjectTypeEnum.BP_BuildingPart, asset.RelatedBuildingMasterID, asset.ClassificationMasterID, null),
					ClassificationMasterID = asset.ClassificationMasterID, ClassificationName = classification?.Name ?? "", AssetLabel = asset.Name, RoomCategory = "", RoomName = ""
				};
			}
			if (type == CalbedexFmObjectTypeEnum.Room)
			{
				var room = c.Room(masterID);
				return new HelpdeskObjectInfo
				{
					ObjectType = type, MasterID = room.MasterID, BuildingMasterId = room.BuildingMasterId,
					AvailableTopicMasterIds = TopicsFor(type, room.BuildingMasterId, 0, room.CategoryText),
					ClassificationName = "", AssetLabel = "", RoomCategory = room.CategoryText, RoomName = RoomName(room)
				};
			}
			if (type == CalbedexFmObjectTypeEnum.Building)
			{
				var building = c.Building(masterID);
				return new HelpdeskObjectInfo
				{
					ObjectType = type, MasterID = building.MasterID, BuildingMasterId = building.MasterID,
					AvailableTopicMasterIds = TopicsFor(type, building.MasterID, 0, null), ClassificationName = "", AssetLabel = "", RoomCategory = "", RoomName = ""
				};
			}
			throw new Fault("UnknownObject", "No QR objects of type " + type);
		}

		// The topics that can be reported on an object of the type in the building (of the classification or room type).
		List<int> TopicsFor(CalbedexFmObjectTypeEnum type, int buildingID, int classificationID, string roomType)
		{
			return c.Topics.Where(t =>
				(type == CalbedexFmObjectTypeEnum.Room ? t.HasRoomRelation && (t.RelateToAllRoomTypes || t.RoomTypes?.Contains(roomType) == true)
					: type == CalbedexFmObjectTypeEnum.Building ? t.HasBuildingRelation
					: t.HasAssetRelation && (t.RelateToAllClassifications || t.ClassificationMasterIds?.Contains(classificationID) == true))
				&& (t.ValidForAllBuildings || t.ValidForBuildingIds?.Contains(buildingID) == true))
				.Select(t => t.MasterId).ToList();
		}
	}
}
