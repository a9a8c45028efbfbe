// Stands in for the Calbedex FM MobileService, locations: estates, lots, buildings (by radius, for the helpdesk, the
// dashboard, the report and its edits), floors, drawings and their labels, rooms and their outlines on a drawing, plan
// signs, layer fields and contacts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FM.Service;
using RalsaRo.Geometry2D;

namespace FMServer
{
	public partial class MobileService
	{
		const int RoomPageSize = 25;

		#region Estates, lots and buildings
		public List<MobileEstate> GetEstates()
		{
			return c.Estates.Select(e => new MobileEstate { MasterID = e.MasterID, Name = e.Name, RoomCount = c.Rooms.Count(r => BuildingOrNull(r.BuildingMasterId)?.EstateMasterID == e.MasterID) }).ToList();
		}

		public List<MobileEstate> GetEstatesForRooms()
		{
			return GetEstates().Where(e => e.RoomCount > 0).ToList();
		}

		public List<LotMobile> GetLotsForFM()
		{
			return c.Lots;
		}

		public List<LotMobile> GetLotsForHelpDesk(int regionId)
		{
			return c.Lots.Where(l => l.ShowInHelpDesk).ToList();
		}

		public ResponseBuildings GetBuildings()
		{
			return new ResponseBuildings { Buildings = c.Buildings.Select(b => ToBuildingInfo(b, true)).ToList() };
		}

		public ResponseBuildings GetBuildingsWithoutPolygons()
		{
			return new ResponseBuildings { Buildings = c.Buildings.Select(b => ToBuildingInfo(b, false)).ToList() };
		}

		public ResponseBuildings GetBuildingsWithinRadius(double latitude, double longitude, int radiusInMeters)
		{
			return new ResponseBuildings { Buildings = c.Buildings.Where(b => Distance(latitude, longitude, b.Latitude, b.Longitude) <= radiusInMeters).Select(b => ToBuildingInfo(b, true)).ToList() };
		}

		// Region 0 is every region.
		public List<BuildingInfo> GetBuildingsForHelpDesk(int regionId)
		{
			return c.Buildings.Where(b => b.ShowInHelpDesk && (regionId == 0 || b.RelatedRegionIDs?.Contains(regionId) == true)).Select(b => ToBuildingInfo(b, true)).ToList();
		}

		BuildingInfo ToBuildingInfo(Building b, bool withPolygon)
		{
			var info = (BuildingInfo)Server.Plain(b, typeof(BuildingInfo));
			info.EstateName = EstateName(b.EstateMasterID);
			info.NameAndAlternativeName = b.Name;
			info.ContainsRooms = c.Rooms.Any(r => r.BuildingMasterId == b.MasterID);
			info.Has3D = b.BIM_BuildingBaseID > 0;
			info.HasAccessTo = true;
			info.ImageURL = b.FavoritePhotoMasterID > 0 ? PhotoUrl(b.FavoritePhotoMasterID) : "";
			if (!withPolygon)
				info.Coordinates = new List<Coordinate>();
			return info;
		}

		public BuildingPageInfo GetBuildingPageInfo(int buildingMasterID)
		{
			var b = c.Building(buildingMasterID);
			var photos = c.Photos.Where(p => p.ObjectType == CalbedexFmObjectTypeEnum.Building && p.ObjectMasterID == b.MasterID).ToList();
			var open = c.WorkOrders.Where(w => w.RelatedBuildingMasterID == b.MasterID && !Closed.Contains(w.Status)).ToList();
			var favorite = b.FavoritePhotoMasterID > 0 ? PhotoUrl(b.FavoritePhotoMasterID) : "";
			return new BuildingPageInfo
			{
				MasterID = b.MasterID,
				RelatedAssets = c.Assets.Count(a => a.RelatedBuildingMasterID == b.MasterID),
				RelatedWorkOrders = open.Count,
				RelatedOverdueWorkOrders = open.Count(w => w.EndDate.Date < DateTime.UtcNow.Date),
				RelatedNewTickets = c.Tickets.Count(t => t.RelatedBuildingMasterID == b.MasterID && t.HDStatus == HelpDeskStatusEnum.New),
				PhotoUrl = favorite,
				FavoritePhotoUrl = favorite,
				PhotoUrls = photos.Select(p => PhotoUrl(p.MasterID)).ToList(),
				PhotoMasterIDs = photos.Select(p => p.MasterID).ToList(),
				RelatedContactPersonMasterIDs = b.RelatedContactPersonMasterIDs ?? new List<int>(),
				RelatedSuppliersContactPersonMasterIDs = b.RelatedSuppliersContactPersonMasterIDs ?? new List<int>(),
				Floors = GetFloors().Where(f => f.BuildingMasterId == b.MasterID).ToList()
			};
		}

		public BuildingReport GetBuildingReport(int masterID)
		{
			var b = c.Building(masterID);
			var info = ToBuildingInfo(b, false);
			var lines = new List<ViewReportLine>
			{
				Line("Name", b.Name),
				Line("Address", b.Address),
				Line("Location", b.LocationName),
				Line("Estate", info.EstateName),
				Line("Description", b.Detail),
				Line("Position", b.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + ", " + b.Longitude.ToString("0.00000", CultureInfo.InvariantCulture), ReportLineTypeEnum.GPS),
				Line("Floors", c.Floors.Count(f => f.BuildingMasterId == b.MasterID).ToString()),
				Line("Rooms", c.Rooms.Count(r => r.BuildingMasterId == b.MasterID).ToString())
			};
			lines[5].IsLink = true;
			lines[5].LinkValue = b.Latitude.ToString(CultureInfo.InvariantCulture) + ";" + b.Longitude.ToString(CultureInfo.InvariantCulture);
			var headers = new List<ViewHeaderPart> { Header("Building", lines.ToArray()) };
			var layer = LayerPairs(b.LayerData).Select(p => Line(p.Name, p.Value)).ToArray();
			if (layer.Any())
				headers.Add(Header("Information", layer));
			return new BuildingReport
			{
				Action = me.AllowEditBuildingMass ? BuildingActionEnum.EditBuilding : BuildingActionEnum.None,
				MasterID = b.MasterID,
				Report = Report(b.Name, "", headers, new List<ViewBodyPart>()),
				Building = info
			};
		}

		public BuildingReport GetBuildingUnrestricted(int masterID)
		{
			return GetBuildingReport(masterID);
		}

		public bool UpdateBuilding(BuildingInfo building)
		{
			var stored = c.Building(building.MasterID);
			var polygon = stored.Coordinates;
			Copy(building, stored, nameof(BuildingInfo.MasterID), nameof(BuildingInfo.EstateName), nameof(BuildingInfo.ImageURL),
				nameof(BuildingInfo.ContainsRooms), nameof(BuildingInfo.Has3D), nameof(BuildingInfo.HasAccessTo));
			if (building.Coordinates == null || !building.Coordinates.Any())
				stored.Coordinates = polygon;
			return true;
		}

		public void UpdateBuildingPhoto(int buildingMasterID, MobilePhoto photo)
		{
			var b = c.Building(buildingMasterID);
			var id = AddPhoto(CalbedexFmObjectTypeEnum.Building, b.MasterID, photo?.Data ?? throw new Fault("InvalidArguments", "No photo"));
			if (b.FavoritePhotoMasterID == 0)
				b.FavoritePhotoMasterID = id;
		}

		public string SetBuildingPhotoFavorite(int buildingMasterID, int photoMasterID)
		{
			var b = c.Building(buildingMasterID);
			var photo = Store.Find(c.Photos.Where(p => p.ObjectType == CalbedexFmObjectTypeEnum.Building && p.ObjectMasterID == b.MasterID), p => p.MasterID, photoMasterID, "photo");
			b.FavoritePhotoMasterID = photo.MasterID;
			return PhotoUrl(photo.MasterID);
		}
		#endregion

		#region Floors and drawings
		public List<FloorInfo> GetFloors()
		{
			return c.Floors.Select(f =>
			{
				var floor = (FloorInfo)Server.Plain(f, typeof(FloorInfo));
				floor.DrawingMasterIds = c.Drawings.Where(d => d.FloorMasterID == f.MasterID).Select(d => d.MasterID).ToList();
				floor.DefaultDrawingMasterID = DefaultDrawing(f.MasterID);
				return floor;
			}).ToList();
		}

		int DefaultDrawing(int floorID)
		{
			var floor = FloorOrNull(floorID);
			return floor?.DefaultDrawingMasterID > 0 ? floor.DefaultDrawingMasterID : c.Drawings.FirstOrDefault(d => d.FloorMasterID == floorID)?.MasterID ?? 0;
		}

		// Building → its floors (highest first) → their drawings.
		public List<DrawingHierarchyItem> GetDrawingHierarchyForBuilding(int buildingMasterID)
		{
			var b = c.Building(buildingMasterID);
			var levels = c.Floors.Where(f => f.BuildingMasterId == b.MasterID).OrderByDescending(f => f.FloorNumber).Select(f => new DrawingHierarchyItem
			{
				BuildingBaseID = b.BIM_BuildingBaseID,
				Type = DrawingHierarchyTypeEnum.Level,
				Header = f.Name,
				Label = f.Name,
				DefaultDrawingID = DefaultDrawing(f.MasterID),
				Elevation = f.BIMLevelHeight,
				LevelExternalID = LevelID(f),
				Children = c.Drawings.Where(d => d.FloorMasterID == f.MasterID).Select(d => new DrawingHierarchyItem
				{
					BuildingBaseID = b.BIM_BuildingBaseID, DrawingID = d.MasterID, Drawing = ToViewDrawing(d), Type = DrawingHierarchyTypeEnum.Drawing,
					Header = d.Number, Label = d.Name, Children = new List<DrawingHierarchyItem>(), Elevation = f.BIMLevelHeight, LevelExternalID = LevelID(f)
				}).ToList()
			}).ToList();
			return new List<DrawingHierarchyItem>
			{
				new DrawingHierarchyItem { BuildingBaseID = b.BIM_BuildingBaseID, Type = DrawingHierarchyTypeEnum.Building, Header = b.Name, Label = b.Address, Children = levels, LevelExternalID = "" }
			};
		}

		public List<DrawingHierarchyItem> GetDrawingHierarchyForBuildingForHelpDesk(int buildingMasterID)
		{
			if (!c.Building(buildingMasterID).ShowInHelpDesk)
				throw new Fault("UnknownObject", "Unknown building: " + buildingMasterID);
			return GetDrawingHierarchyForBuilding(buildingMasterID);
		}

		static string LevelID(FloorInfo f) => "L" + f.FloorNumber;

		ViewDrawing ToViewDrawing(Drawing d)
		{
			var floor = c.Floor(d.FloorMasterID);
			return new ViewDrawing
			{
				ID = d.MasterID, ExternalID = "D" + d.MasterID, Name = d.Name, Number = d.Number, LevelExternalID = LevelID(floor), Type = d.Type,
				Discipline = d.Discipline ?? "", SubDiscipline = "", Approved = true, FragmentID = d.MasterID,
				Geometry = new ViewDrawingGeoInfo { CachePath = "drawing/" + d.MasterID, Drawing2Site = DrawingToSite(floor) }, Scale = 100
			};
		}

		// Drawing units are metres on the building's site grid (x, z; y is up); the floor's height lifts it.
		static ViewUVTransformation DrawingToSite(FloorInfo floor)
		{
			return new ViewUVTransformation
			{
				Origin = new ViewUVTransformationVec3 { Y = floor.BIMLevelHeight ?? 0 },
				UVec = new ViewUVTransformationVec3 { X = 1 },
				VVec = new ViewUVTransformationVec3 { Z = 1 }
			};
		}

		// A drawing as such is uploaded; as its floor's default drawing it is the floor's active one.
		public DrawingInfo GetDrawingInfo(int drawingMasterID)
		{
			var d = c.Drawing(drawingMasterID);
			return new DrawingInfo { DrawingMasterID = d.MasterID, Status = DrawingStatusEnum.Uploaded, URL = FileUrl("drawing", d.MasterID, d.Number + ".svg"), Mapping = DrawingToSite(c.Floor(d.FloorMasterID)) };
		}

		// The outlines of the rooms of the drawing's floor, triangulated, in drawing units (z 0).
		public GetRoomPolygonMeshResult GetRoomPolygonMesh(int drawingMasterID)
		{
			var d = c.Drawing(drawingMasterID);
			RoomPolygonMesh Mesh(Room r)
			{
				var outline = Enumerable.Range(0, r.Outline.Count / 2).Select(i => new Double2(r.Outline[2 * i], r.Outline[2 * i + 1])).ToList();
				return new RoomPolygonMesh
				{
					roomMasterID = r.MasterID,
					points = outline.SelectMany(p => new[] { p.X, p.Y, 0 }).ToList(),
					indices = Mesher2DLibTess.Triangulate(new List<List<Double2>> { outline }).ToList()
				};
			}
			return new GetRoomPolygonMeshResult { roomPolygons = c.Rooms.Where(r => r.FloorMasterId == d.FloorMasterID && r.Outline?.Count >= 6).Select(Mesh).ToList() };
		}

		public DrawingInfo GetDefaultDrawingInfoForFloor(int floorMasterID)
		{
			var drawing = DefaultDrawing(c.Floor(floorMasterID).MasterID);
			if (drawing == 0)
				return new DrawingInfo { Status = DrawingStatusEnum.NoDrawing, URL = "" };
			var info = GetDrawingInfo(drawing);
			info.Status = DrawingStatusEnum.Active;
			return info;
		}

		// The room labels of the drawing's floor.
		public List<SignPosition> GetFloorPlanLabels(int drawingMasterID)
		{
			var d = c.Drawing(drawingMasterID);
			return c.Rooms.Where(r => r.FloorMasterId == d.FloorMasterID).Select(r => new SignPosition
			{
				Name = RoomName(r) + "\n" + r.CategoryText + "\n" + r.AreaText, Detail = r.CategoryText, MasterID = r.MasterID, ObjectType = CalbedexFmObjectTypeEnum.Room,
				MapX = r.MapX, MapY = r.MapY, DrawingMasterID = d.MasterID, Color = r.Color, FloorMasterID = r.FloorMasterId
			}).ToList();
		}

		public List<SignPosition> GetFloorPlanLabelsHelpdesk(int drawingMasterID)
		{
			return GetFloorPlanLabels(drawingMasterID);
		}

		// The registrations placed on a plan or by GPS: open work orders, open tickets and assets.
		public List<SignPosition> GetSignPositions()
		{
			SignPosition Sign(string name, string detail, int id, CalbedexFmObjectTypeEnum type, int drawing, int floor, double x, double y, double? latitude, double? longitude, uint color)
			{
				return new SignPosition { Name = name, Detail = detail, MasterID = id, ObjectType = type, DrawingMasterID = drawing, FloorMasterID = floor, MapX = x, MapY = y,
					Latitude = latitude ?? 0, Longitude = longitude ?? 0, Color = color };
			}
			bool Placed(int drawing, double? latitude) => drawing > 0 || (latitude ?? 0) != 0;
			var signs = c.WorkOrders.Where(w => Placed(w.DrawingMasterID, w.Latitude) && !Closed.Contains(w.Status))
				.Select(w => Sign(w.Name, w.Number, w.MasterID, CalbedexFmObjectTypeEnum.OAM_WorkOrder, w.DrawingMasterID, w.FloorMasterID, w.MapX, w.MapY, w.Latitude, w.Longitude, Color(c.Priorities.FirstOrDefault(p => p.MasterID == w.PriorityMasterID)?.Color)))
				.Concat(c.Tickets.Where(t => Placed(t.DrawingMasterID, t.Latitude) && t.HDStatus != HelpDeskStatusEnum.Completed && t.HDStatus != HelpDeskStatusEnum.Rejected)
				.Select(t => Sign(t.TopicName, t.Number, t.MasterID, CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry, t.DrawingMasterID, t.FloorMasterID, t.MapX, t.MapY, t.Latitude, t.Longitude, 0xFFE08000)))
				.Concat(c.Assets.Where(a => Placed(a.RelatedDrawingMasterID, a.Latitude))
				.Select(a => Sign(a.Name, c.Classifications.FirstOrDefault(x => x.MasterID == a.ClassificationMasterID)?.Name, a.MasterID, CalbedexFmObjectTypeEnum.BP_BuildingPart, a.RelatedDrawingMasterID, a.RelatedFloorMasterID, a.MapX, a.MapY, a.Latitude, a.Longitude, 0xFF2060C0)));
			return signs.ToList();
		}
		#endregion

		#region Rooms
		RoomMobile ToRoomMobile(Room r)
		{
			var room = (RoomMobile)Server.Plain(r, typeof(RoomMobile));
			room.Name = RoomName(r);
			room.FloorText = FloorOrNull(r.FloorMasterId)?.Name ?? "";
			room.AssetCountText = c.Assets.Count(a => a.RelatedRoomMasterID == r.MasterID).ToString();
			room.HelpdeskInfo = HelpdeskInfo(CalbedexFmObjectTypeEnum.Room, r.MasterID);
			room.Action = me.AllowSpaceManagement ? RoomActionEnum.EditRoom : RoomActionEnum.None;
			return room;
		}

		public RoomMobile GetRoomMobile(int masterID)
		{
			return ToRoomMobile(c.Room(masterID));
		}

		public RoomMobile GetRoomUnrestricted(int masterID)
		{
			return ToRoomMobile(c.Room(masterID));
		}

		public RoomReport GetRoomReport(int masterID)
		{
			return ToRoomReport(c.Room(masterID));
		}

		RoomReport ToRoomReport(Room r)
		{
			var room = ToRoomMobile(r);
			var headers = new List<ViewHeaderPart>
			{
				Header("Room", Line("Number", r.RoomNumber), Line("Name", r.RoomName), Line("Category", r.CategoryText), Line("Area", r.AreaText),
					Line("Floor", room.FloorText), Line("Building", BuildingOrNull(r.BuildingMasterId)?.Name), Line("Assets", room.AssetCountText))
			};
			var layer = LayerPairs(r.LayerData).Select(p => Line(p.Name, p.Value)).ToArray();
			if (layer.Any())
				headers.Add(Header("Information", layer));
			var assets = c.Assets.Where(a => a.RelatedRoomMasterID == r.MasterID).Select(a => Line("", a.Name, ReportLineTypeEnum.Asset, a.MasterID)).ToList();
			var bodies = assets.Any() ? new List<ViewBodyPart> { new ViewBodyPart { EntryTitle = "Assets", EntryDateString = "", ReportLines = assets, Attachments = new List<ViewCommentAttachmentBase>() } } : new List<ViewBodyPart>();
			return new RoomReport { MasterID = r.MasterID, Room = room, Report = Report(room.Name, r.RoomNumber, headers, bodies) };
		}

		// Page -1 is every room at once (the Android app asks so); pages count from 0.
		public RoomReportsResponse GetRoomReportsForPlacement(int estateMasterID, int buildingMasterID, int floorMasterID, int pageNumber)
		{
			var rooms = c.Rooms.Where(r => (estateMasterID == 0 || BuildingOrNull(r.BuildingMasterId)?.EstateMasterID == estateMasterID)
				&& (buildingMasterID == 0 || r.BuildingMasterId == buildingMasterID) && (floorMasterID == 0 || r.FloorMasterId == floorMasterID))
				.OrderBy(r => r.RoomNumber).ToList();
			var page = pageNumber < 0 ? rooms : rooms.Skip(pageNumber * RoomPageSize).Take(RoomPageSize).ToList();
			return new RoomReportsResponse
			{
				PageNumber = pageNumber,
				IsLastPage = pageNumber < 0 || (pageNumber + 1) * RoomPageSize >= rooms.Count,
				Rooms = page.Select(ToRoomReport).ToList()
			};
		}

		public RoomReportsResponse GetRoomReportsForPlacementHelpDesk(int estateMasterID, int buildingMasterID, int floorMasterID, int pageNumber)
		{
			return GetRoomReportsForPlacement(estateMasterID, buildingMasterID, floorMasterID, pageNumber);
		}

		public bool UpdateRoom(RoomMobile room)
		{
			var stored = c.Room(room.MasterID);
			Copy(room, stored, nameof(RoomMobile.MasterID), nameof(RoomMobile.BuildingMasterId), nameof(RoomMobile.FloorMasterId),
				nameof(RoomMobile.Name), nameof(RoomMobile.FloorText), nameof(RoomMobile.AssetCountText), nameof(RoomMobile.HelpdeskInfo), nameof(RoomMobile.Action));
			return true;
		}
		#endregion

		#region Layer fields and contacts
		public ResponseLayerConfiguration GetLayerfieldConfiguration()
		{
			return new ResponseLayerConfiguration { AllLayerFields = c.LayerFields.OrderBy(f => f.SortOrder).ToList() };
		}

		public List<LayerDataPair> GetLayerDataForObject(int objectMasterID, CalbedexFmObjectTypeEnum objectType)
		{
			List<LayerFieldInstanceMobile> data;
			switch (objectType)
			{
				case CalbedexFmObjectTypeEnum.Building: data = c.Building(objectMasterID).LayerData; break;
				case CalbedexFmObjectTypeEnum.Room: data = c.Room(objectMasterID).LayerData; break;
				case CalbedexFmObjectTypeEnum.OAM_WorkOrder: data = c.WorkOrder(objectMasterID).WorkOrderLayerData; break;
				case CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry: data = c.Ticket(objectMasterID).LayerData; break;
				default:
					if (!IsAsset(objectType))
						throw new Fault("UnknownObject", "No layer data for objects of type " + objectType);
					data = c.Asset(objectMasterID).LayerData;
					break;
			}
			return LayerPairs(data).ToList();
		}

		// Suppliers are the external contacts.
		public MobileContactPersons GetContactPersons()
		{
			return new MobileContactPersons
			{
				SupplierContactPersons = c.Contacts.Where(x => x.ContactType == ContactTypeEnum.External).ToList(),
				ContactPersons = c.Contacts.Where(x => x.ContactType != ContactTypeEnum.External).ToList()
			};
		}
		#endregion
	}
}
