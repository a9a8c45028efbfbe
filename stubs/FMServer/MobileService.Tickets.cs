// Stands in for the Calbedex FM MobileService, tickets and helpdesk: topics, ticket filter items, ticket list items and
// the ticket report, and the helpdesk layer fields.
using System;
using System.Collections.Generic;
using System.Linq;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		public List<TopicMobile> GetTopicsNew()
		{
			return c.Topics.OrderBy(t => t.SortOrder).ToList();
		}

		// The helpdesk app reports only on buildings shown in the helpdesk.
		public List<TopicMobile> GetTopicsHelpdesk()
		{
			return c.Topics.Where(t => t.ValidForAllBuildings || t.ValidForBuildingIds?.Any(id => BuildingOrNull(id)?.ShowInHelpDesk == true) == true).OrderBy(t => t.SortOrder).ToList();
		}

		public List<LayerFieldMobile> GetHelpDeskLayerFields()
		{
			return c.LayerFields.Where(f => f.ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry).OrderBy(f => f.SortOrder).ToList();
		}

		public List<FilterItemRPC> GetHelpDeskEntryFilterItems(List<int> masterIDs)
		{
			return masterIDs.Select(id => c.Ticket(id)).Select(t =>
			{
				var item = FilterItem(CompactItem(t));
				item.SectionMasterID = t.AssignedSectionMasterID;
				return item;
			}).ToList();
		}

		static DateTime Deadline(Ticket t) => t.Created.AddDays(t.DeadlineDaysAfter);

		WorkOrderCompactItem CompactItem(Ticket t)
		{
			var building = BuildingOrNull(t.RelatedBuildingMasterID);
			return new WorkOrderCompactItem
			{
				MasterID = t.MasterID,
				Color = 0,
				Title = t.TopicName,
				IdentificationField = t.Number,
				WorkOrderDate = Date(t.Created),
				Status = StatusText(t.HDStatus),
				ResponsibleUser = t.AssignedUserMasterID > 0 ? UserName(t.AssignedUserMasterID) : SectionName(t.AssignedSectionMasterID),
				ResponsibleCompany = "",
				Placement = Placement(t.RelatedBuildingMasterID, t.RelatedRoomMasterID, t.RelatedBuildingPartMasterID),
				PlacementPrecision = t.PlacementDescription ?? "",
				HelpDeskDescription = t.Description,
				HelpDeskReporter = t.RegisteredBy,
				ObjectType = CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry,
				SortDate = Deadline(t),
				StatusInt = (int)t.HDStatus,
				RelatedEstateMasterIDs = building == null ? new List<int>() : new List<int> { building.EstateMasterID },
				RelatedBuildingMasterIDs = building == null ? new List<int>() : new List<int> { building.MasterID },
				Latitude = t.Latitude ?? building?.Latitude ?? double.NaN,
				Longitude = t.Longitude ?? building?.Longitude ?? double.NaN
			};
		}

		ResponsePMReport TicketReport(Ticket t)
		{
			var header = Header("Ticket",
				Line("Status", StatusText(t.HDStatus)),
				Line("Topic", t.TopicName),
				Line("Registered", Date(t.Created)),
				Line("Reported by", t.RegisteredBy),
				string.IsNullOrEmpty(t.UserEmail) ? null : Line("E-mail", t.UserEmail, ReportLineTypeEnum.Email),
				string.IsNullOrEmpty(t.UserPhoneNo) ? null : Line("Phone", t.UserPhoneNo),
				Line("Deadline", Date(Deadline(t))),
				Line("Responsible", t.AssignedUserMasterID > 0 ? UserName(t.AssignedUserMasterID) : SectionName(t.AssignedSectionMasterID)),
				Line("Description", t.Description),
				string.IsNullOrEmpty(t.PlacementDescription) ? null : Line("Placement description", t.PlacementDescription),
				t.IsComplaint ? Line("Complaint", "Yes") : null);
			var lines = header.ReportLines;
			lines.AddRange(LayerPairs(t.LayerData).Select(p => Line(p.Name, p.Value)));
			var mobile = (TicketMobile)Server.Plain(t, typeof(TicketMobile));
			mobile.Photos = new List<MobilePhoto>();
			mobile.IsEditable = me.AllowEditHelpDesk && t.HDStatus != HelpDeskStatusEnum.Completed && t.HDStatus != HelpDeskStatusEnum.Rejected;
			return new ResponsePMReport
			{
				MasterID = t.MasterID,
				ObjectType = CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry,
				Report = PlacedReport(t.TopicName, t.Number, header, t.RelatedBuildingMasterID, t.RelatedRoomMasterID, t.RelatedBuildingPartMasterID, t.DrawingMasterID, t.FloorMasterID, t.MapX, t.MapY, t.Log),
				TicketMobile = mobile
			};
		}
	}
}
