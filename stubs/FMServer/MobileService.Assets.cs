// Stands in for the Calbedex FM MobileService, assets and meters: classifications and disciplines, asset folders per
// classification, lists, the asset report and related work, products, and the asset, reading and image registration changes.
using System;
using System.Collections.Generic;
using System.Linq;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		#region Hierarchy, folders and lists
		public AssetCacheData GetAssetCacheData()
		{
			return new AssetCacheData { Classifications = c.Classifications, ClassificationMapping = c.ClassificationMapping, Disciplines = c.Disciplines };
		}

		public RPC_ClassificationSettings GetClassificationSettings(int masterID)
		{
			var classification = c.Classification(masterID);
			return new RPC_ClassificationSettings { ShowWarranty = classification.ShowWarranty, ShowProduct = classification.ShowProducts };
		}

		// The filtered assets, one folder per classification they have.
		public List<AssetFolder> GetAssetFolders(AssetFilter filter)
		{
			return Filtered(filter).GroupBy(a => a.ClassificationMasterID).Select(g =>
			{
				var classification = c.Classifications.FirstOrDefault(x => x.MasterID == g.Key);
				return new AssetFolder { Name = classification?.Name ?? "", ClassificationCode = classification?.Code ?? "", ClassificationMasterId = g.Key, Count = g.Count().ToString() };
			}).OrderBy(f => f.ClassificationCode).ToList();
		}

		public List<AssetListItem> GetAssetFolderList(AssetFilter filter)
		{
			return Filtered(filter).Where(a => filter.ClassificationMasterID > 0 ? a.ClassificationMasterID == filter.ClassificationMasterID
					: string.IsNullOrEmpty(filter.ClassificationCode) || c.Classifications.FirstOrDefault(x => x.MasterID == a.ClassificationMasterID)?.Code == filter.ClassificationCode)
				.OrderBy(a => a.Name)
				.Select(a => new AssetListItem { MasterID = a.MasterID, Title = a.Name, Name = a.Name, Placement = Placement(a.RelatedBuildingMasterID, a.RelatedRoomMasterID), Detail = a.Detail ?? "", Classification = ClassificationName(a) })
				.ToList();
		}

		IEnumerable<AssetMobile> Filtered(AssetFilter filter)
		{
			return c.Assets.Where(a => a.RelatedBuildingMasterID == filter.BuildingMasterId
				&& (filter.FloorMasterId == 0 || AssetFloor(a) == filter.FloorMasterId)
				&& (filter.RoomMasterId == 0 || a.RelatedRoomMasterID == filter.RoomMasterId)
				&& (filter.DisciplineMasterIDs == null || !filter.DisciplineMasterIDs.Any() || filter.DisciplineMasterIDs.Intersect(Disciplines(a)).Any()));
		}

		int AssetFloor(AssetMobile a) => a.RelatedFloorMasterID > 0 ? a.RelatedFloorMasterID : RoomOrNull(a.RelatedRoomMasterID)?.FloorMasterId ?? 0;

		static IEnumerable<int> Disciplines(AssetMobile a) => (a.DisciplineMasterIDs ?? new List<int>()).Append(a.DisciplineMasterID).Where(d => d > 0).Distinct();

		string ClassificationName(AssetMobile a) => c.Classifications.FirstOrDefault(x => x.MasterID == a.ClassificationMasterID)?.Name ?? "";

		public List<AssetItem> GetBuildingParts(int buildingMasterID, int roomMasterID)
		{
			c.Building(buildingMasterID);
			return c.Assets.Where(a => a.RelatedBuildingMasterID == buildingMasterID && (roomMasterID == 0 || a.RelatedRoomMasterID == roomMasterID)).OrderBy(a => a.Name).Select(a => new AssetItem
			{
				MasterID = a.MasterID, RoomMasterId = a.RelatedRoomMasterID, Name = a.Name, Placement = Placement(a.RelatedBuildingMasterID, a.RelatedRoomMasterID),
				Detail = a.Detail ?? "", Classification = ClassificationName(a), RoomName = RoomOrNull(a.RelatedRoomMasterID) is Room r ? RoomName(r) : "",
				HelpdeskInfo = HelpdeskInfo(CalbedexFmObjectTypeEnum.BP_BuildingPart, a.MasterID)
			}).ToList();
		}

		public List<FilterItemRPC> GetBuildingPartFilterItems(List<int> masterIDs)
		{
			return masterIDs.Select(id => c.Asset(id)).Select(a => new FilterItemRPC
			{
				MasterID = a.MasterID, ObjectType = CalbedexFmObjectTypeEnum.BP_BuildingPart, Title = a.Name, Status = "", ResponsibleUser = "", ResponsibleCompany = "",
				Placement = Placement(a.RelatedBuildingMasterID, a.RelatedRoomMasterID), PlacementPrecision = a.RelatedRoomMasterID > 0 ? "Room" : "Building",
				HelpDeskDescription = "", HelpDeskReporter = "", RelatedBuildingMasterIDs = new List<int> { a.RelatedBuildingMasterID },
				DisciplineMasterIDs = Disciplines(a).ToList(), AdviserDisciplines = string.Join(", ", Disciplines(a).Select(d => c.Disciplines.FirstOrDefault(x => x.MasterID == d)?.Name))
			}).ToList();
		}

		public List<ProductListItem> GetProductList(ProductFilter filter)
		{
			var classification = filter.ClassificationMasterID > 0 ? filter.ClassificationMasterID : c.Classifications.FirstOrDefault(x => x.Code == filter.ClassificationCode)?.MasterID ?? -1;
			var all = filter.ClassificationMasterID == 0 && string.IsNullOrEmpty(filter.ClassificationCode);
			return c.Products.Where(p => all || p.ClassificationMasterID == classification)
				.Select(p => new ProductListItem { MasterID = p.MasterID, Title = p.Name, Detail = (p.Producer + " " + p.Typename).Trim(), Warranty = p.Warranty }).ToList();
		}
		#endregion

		#region Report and related work
		public bool PrepareReport(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			if (IsAsset(objectType))
				c.Asset(masterID);
			else if (objectType == CalbedexFmObjectTypeEnum.OAM_WorkOrder)
				c.WorkOrder(masterID);
			else if (objectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry)
				c.Ticket(masterID);
			else
				throw new Fault("UnknownObject", "No reports of type " + objectType);
			return true;
		}

		public AssetReport GetAssetReport(int masterID)
		{
			var a = c.Asset(masterID);
			var asset = ToAssetMobile(a);
			var headers = new List<ViewHeaderPart>
			{
				Header("Asset", Line("Name", a.Name), Line("Classification", ClassificationName(a)), Line("Description", a.Description),
					Line("Disciplines", string.Join(", ", Disciplines(a).Select(d => c.Disciplines.FirstOrDefault(x => x.MasterID == d)?.Name))),
					asset.Product == null ? null : Line("Product", asset.Product.Name),
					a.InstallationDate is DateTime installed ? Line("Installed", Date(installed)) : null,
					a.WarrantyEndDate is DateTime warranty ? Line("Warranty until", Date(warranty)) : null,
					string.IsNullOrEmpty(asset.RemainingWarranty) ? null : Line("Remaining warranty", asset.RemainingWarranty))
			};
			ViewBodyPart meterData = null;
			var readings = new List<ViewBodyPart>();
			if (asset.Meter != null)
			{
				var m = asset.Meter;
				meterData = new ViewBodyPart
				{
					EntryTitle = "Meter data", EntryDateString = "", ViewBodyPartType = ViewBodyPartTypeEnum.Unknown, Attachments = new List<ViewCommentAttachmentBase>(),
					ReportLines = new[] { Line("Meter number", m.MeterNumber), Line("Type", m.MeterType), Line("Unit", m.Unit.ToString()),
						Line("Latest reading", m.LatestMeasurementValue?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "-", ReportLineTypeEnum.MeterReading),
						m.LatestMeasurementDate is DateTime read ? Line("Read", Date(read)) : null }.Where(l => l != null).ToList()
				};
				readings = c.Readings.Where(r => r.MeterMasterID == m.MasterID).OrderByDescending(r => r.MeasurementDate).Select(r => new ViewBodyPart
				{
					EntryDate = r.MeasurementDate, EntryDateString = Date(r.MeasurementDate), EntryTitle = "Reading", ViewBodyPartType = ViewBodyPartTypeEnum.Unknown,
					ReportLines = new List<ViewReportLine> { Line("Value", r.MeasurementValue.ToString(System.Globalization.CultureInfo.InvariantCulture), ReportLineTypeEnum.MeterReading) },
					Attachments = new List<ViewCommentAttachmentBase>()
				}).ToList();
			}
			var layer = LayerPairs(a.LayerData).Select(p => Line(p.Name, p.Value)).ToArray();
			if (layer.Any())
				headers.Add(Header("Information", layer));
			var report = PlacedReport(a.Name, ClassificationName(a), headers[0], a.RelatedBuildingMasterID, a.RelatedRoomMasterID, 0, a.RelatedDrawingMasterID, a.RelatedFloorMasterID, a.MapX, a.MapY, new List<LogEntry>());
			report.Headers = headers;
			if (meterData != null)
				report.BodyParts.Insert(0, meterData);
			report.BodyParts.AddRange(readings);
			return new AssetReport { MasterID = a.MasterID, Report = report, Asset = asset };
		}

		AssetMobile ToAssetMobile(AssetMobile a)
		{
			var asset = (AssetMobile)Server.Plain(a, typeof(AssetMobile));
			var work = c.WorkOrders.Where(w => w.RelatedBuildingPartMasterID == a.MasterID).ToList();
			asset.BuildingName = BuildingOrNull(a.RelatedBuildingMasterID)?.Name ?? "";
			asset.RoomName = RoomOrNull(a.RelatedRoomMasterID) is Room room ? RoomName(room) : "";
			asset.Photos = new List<MobilePhoto>();
			asset.Product = c.Products.FirstOrDefault(p => p.MasterID == a.ProductMasterID) is Product product ? (ProductMobile)Server.Plain(product, typeof(ProductMobile)) : null;
			asset.HasCompletedTasks = work.Any(w => Closed.Contains(w.Status));
			asset.HasUpcomingTasks = work.Any(w => !Closed.Contains(w.Status));
			asset.HasRecurringWorkOrders = work.Any(Recurring);
			asset.HasServiceAgreements = ServiceAgreements(work).Any();
			asset.IsEditable = me.AllowEditBuildingParts;
			asset.HelpdeskObject = HelpdeskInfo(CalbedexFmObjectTypeEnum.BP_BuildingPart, a.MasterID);
			asset.WarrantyEndDateDisplay = a.WarrantyEndDate;
			asset.RemainingWarranty = a.WarrantyEndDate is DateTime end && end > DateTime.UtcNow ? (int)((end - DateTime.UtcNow).TotalDays / 30.44) + " months" : "";
			if (asset.Meter != null)
			{
				var latest = c.Readings.Where(r => r.MeterMasterID == asset.Meter.MasterID).OrderBy(r => r.MeasurementDate).LastOrDefault();
				asset.Meter.LatestMeasurementValue = latest?.MeasurementValue;
				asset.Meter.LatestMeasurementDate = latest?.MeasurementDate;
			}
			return asset;
		}

		static bool Recurring(WorkOrderMobile w) => w.PreventivePlanMobile != null && w.PreventivePlanMobile.IntervalType != PlanIntervalMobileTypeEnum.NoPlan;

		public AssetRelatedObjectsFolder GetRelatedObjectsForAsset(int assetMasterID)
		{
			var work = c.WorkOrders.Where(w => w.RelatedBuildingPartMasterID == c.Asset(assetMasterID).MasterID).ToList();
			WorkOrderListItem Item(WorkOrder w) => new WorkOrderListItem
			{
				MasterID = w.MasterID, Title = w.Name, Description = w.Description ?? "", Related = Placement(w.RelatedBuildingMasterID, w.RelatedRoomMasterID),
				Status = StatusText(w.Status), DisplayDate = Date(w.EndDate), SortDate = w.EndDate, WorkOrderNumber = w.Number
			};
			return new AssetRelatedObjectsFolder
			{
				HistoryWorkOrders = work.Where(w => Closed.Contains(w.Status)).OrderByDescending(w => w.EndDate).Select(Item).ToList(),
				UpcomingWorkOrders = work.Where(w => !Closed.Contains(w.Status)).OrderBy(w => w.EndDate).Select(Item).ToList(),
				RecurringWorkOrders = work.Where(Recurring).Select(Item).ToList(),
				ServiceAgreements = ServiceAgreements(work).Select(a => new WorkOrderListItem
				{
					MasterID = a.MasterID, Title = a.Name, Description = a.CompanyName ?? "", Related = "", Status = "", DisplayDate = "", WorkOrderNumber = ""
				}).ToList()
			};
		}

		// An asset's service agreements: those its work orders are done under.
		IEnumerable<RPC_ServiceAgreement> ServiceAgreements(List<WorkOrder> work) => c.ServiceAgreements.Where(a => work.Any(w => w.AssignedServiceAgreementMasterID == a.MasterID));
		#endregion

		#region Changes
		public bool UpdateAsset(AssetMobile asset)
		{
			var stored = c.Assets.FirstOrDefault(a => asset.MasterID > 0 ? a.MasterID == asset.MasterID : !string.IsNullOrEmpty(a.GUID) && a.GUID == asset.GUID);
			if (stored == null && asset.MasterID > 0)
				throw new Fault("UnknownObject", "Unknown asset: " + asset.MasterID);
			if (stored != null && asset.MasterID == 0)
				return true;
			if (asset.Action == AssetActionEnum.Delete)
			{
				c.Assets.Remove(stored);
				return true;
			}
			CheckPlacement(asset.RelatedBuildingMasterID, asset.RelatedRoomMasterID, 0);
			c.Classification(asset.ClassificationMasterID);
			// a new one is stored once it is filled in, so that a reader never sees it half written
			var added = stored == null;
			if (added)
				stored = new AssetMobile { MasterID = c.NextId() };
			Copy(asset, stored, nameof(AssetMobile.MasterID), nameof(AssetMobile.Photos), nameof(AssetMobile.BuildingName), nameof(AssetMobile.RoomName),
				nameof(AssetMobile.HelpdeskObject), nameof(AssetMobile.Product), nameof(AssetMobile.Action));
			if (stored.Meter != null && stored.Meter.MasterID == 0)
				stored.Meter.MasterID = c.NextId();
			if (added)
				c.Assets.Add(stored);
			foreach (var photo in asset.Photos ?? new List<MobilePhoto>())
				AddPhoto(CalbedexFmObjectTypeEnum.BP_BuildingPart, stored.MasterID, photo.Data);
			return true;
		}

		public bool UpdateEnergyMeasurement(MeasurementMobile measurement)
		{
			var meter = c.Assets.Select(a => a.Meter).FirstOrDefault(m => m != null && m.MasterID == measurement.MeterMasterID)
				?? throw new Fault("UnknownObject", "Unknown meter: " + measurement.MeterMasterID);
			if (!meter.IsActive || meter.IsExternal)
				throw new Fault("InvalidOperation", "Meter " + meter.MeterNumber + " takes no readings");
			c.Readings.Add(measurement);
			return true;
		}

		public bool UpdateImageRegistration(ImageRegistrationMobile imageRegistration)
		{
			var stored = c.ImageRegistrations.FirstOrDefault(r => r.MasterID == imageRegistration.MasterID && r.MasterID > 0);
			if (stored == null && imageRegistration.MasterID > 0)
				throw new Fault("UnknownObject", "Unknown image registration: " + imageRegistration.MasterID);
			if (imageRegistration.Action == AssetActionEnum.Delete)
			{
				c.ImageRegistrations.Remove(stored);
				return true;
			}
			CheckPlacement(imageRegistration.RelatedBuildingMasterID ?? 0, imageRegistration.RelatedRoomMasterID, 0);
			var added = stored == null;
			if (added)
				stored = new ImageRegistrationMobile { MasterID = c.NextId() };
			Copy(imageRegistration, stored, nameof(ImageRegistrationMobile.MasterID));
			if (added)
				c.ImageRegistrations.Add(stored);
			return true;
		}
		#endregion
	}
}
