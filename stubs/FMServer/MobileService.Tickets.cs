// Stands in for the Calbedex FM MobileService, tickets and helpdesk: topics, ticket filter items, ticket list items and
// the ticket report, the helpdesk layer fields, and the changes the app's TicketAction and HelpDeskAction send.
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

		#region Changes
		static readonly HelpDeskStatusEnum[] ClosedTicket = { HelpDeskStatusEnum.Completed, HelpDeskStatusEnum.Rejected, HelpDeskStatusEnum.Cancelled };

		// A ticket made or changed in the app; its Action says what: Edit (or a new ticket), Start, Reject, Delete or a message.
		public bool UpdateTicket(TicketMobile ticket)
		{
			var stored = c.Tickets.FirstOrDefault(t => ticket.MasterID > 0 ? t.MasterID == ticket.MasterID : !string.IsNullOrEmpty(t.GUID) && t.GUID == ticket.GUID);
			if (stored == null && ticket.MasterID > 0)
				throw new Fault("UnknownObject", "Unknown ticket: " + ticket.MasterID);
			if (stored != null && ticket.MasterID == 0)
				return true;
			if (stored == null)
			{
				stored = NewTicket();
				Copy(ticket, stored, nameof(TicketMobile.MasterID), nameof(TicketMobile.HDStatus), nameof(TicketMobile.Photos), nameof(TicketMobile.RegisteredBy), nameof(TicketMobile.DeadlineDaysAfter));
				Place(stored, ticket.PlacementMobile);
				// A new ticket that names no section goes to its reporter's, as the app's own empty ticket does (RpcUtilities.GetEmptyTicket).
				if (stored.AssignedSectionMasterID == 0)
					stored.AssignedSectionMasterID = me.SectionID;
				Reported(stored, ticket.Photos);
				return true;
			}
			if (ClosedTicket.Contains(stored.HDStatus))
				throw new Fault("InvalidOperation", "Ticket " + stored.Number + " is closed");

			switch (ticket.Action)
			{
				case WorkOrderActionEnum.Delete:
					c.Tickets.Remove(stored);
					break;
				case WorkOrderActionEnum.Start:
				case WorkOrderActionEnum.StartHelpDesk:
					stored.HDStatus = HelpDeskStatusEnum.Started;
					stored.Log.Add(Entry("Started by", null));
					break;
				case WorkOrderActionEnum.Reject:
				case WorkOrderActionEnum.RejectHelpDesk:
					stored.HDStatus = HelpDeskStatusEnum.Rejected;
					stored.Log.Add(Entry("Rejected by", ticket.MessageToReporter, ticket.Photos));
					if (!string.IsNullOrEmpty(ticket.InternalRejectionText))
					{
						var reason = Entry("Reason for rejection", ticket.InternalRejectionText);
						reason.Internal = true;
						stored.Log.Add(reason);
					}
					break;
				case WorkOrderActionEnum.SendMessageToReporter:
					stored.Log.Add(Entry("Message to reporter from", ticket.MessageToReporter, ticket.Photos));
					break;
				default:
					CheckPlacement(ticket.RelatedBuildingMasterID, ticket.RelatedRoomMasterID, ticket.RelatedBuildingPartMasterID);
					Copy(ticket, stored, nameof(TicketMobile.MasterID), nameof(TicketMobile.HDStatus), nameof(TicketMobile.Photos), nameof(TicketMobile.GUID), nameof(TicketMobile.RegisteredBy));
					stored.TopicName = Store.Find(c.Topics, t => t.MasterId, stored.TopicMasterID, "topic").Name;
					stored.Log.Add(Entry("Changed by", null, ticket.Photos));
					break;
			}
			return true;
		}

		// A helpdesk request: a new ticket on the topic and the object it was reported on.
		public bool UpdateHelpDesk(HelpDeskMobile helpDesk)
		{
			if (helpDesk.MasterID > 0)
				throw new Fault("InvalidOperation", "Helpdesk requests can only be registered");
			var topic = Store.Find(c.Topics, t => t.MasterId, helpDesk.TopicMasterId, "topic");
			CheckPlacement(helpDesk.RelatedBuildingMasterID, helpDesk.RelatedRoomMasterID, helpDesk.RelatedBuildingPartMasterID);
			var stored = NewTicket();
			stored.TopicMasterID = topic.MasterId;
			stored.Description = helpDesk.Description;
			stored.PlacementDescription = helpDesk.PlacementDescription;
			stored.RelatedBuildingMasterID = helpDesk.RelatedBuildingMasterID;
			stored.RelatedRoomMasterID = helpDesk.RelatedRoomMasterID;
			stored.RelatedBuildingPartMasterID = helpDesk.RelatedBuildingPartMasterID;
			stored.LotMasterID = helpDesk.LotMasterID;
			stored.Latitude = helpDesk.Latitude;
			stored.Longitude = helpDesk.Longitude;
			stored.AssignedSectionMasterID = helpDesk.AssignedSectionMasterID;
			stored.AssignedUserMasterID = helpDesk.AssignedUserMasterID;
			stored.ContactPersons = helpDesk.ContactPersons;
			Reported(stored, helpDesk.Photos);
			return true;
		}

		// A new ticket from the app sends its place in its placement record; what the ticket names itself comes first.
		static void Place(Ticket ticket, PlacementMobile placement)
		{
			if (placement == null)
				return;
			if (ticket.RelatedBuildingMasterID == 0)
				ticket.RelatedBuildingMasterID = placement.RelatedBuildingMasterID;
			if (ticket.RelatedRoomMasterID == 0)
				ticket.RelatedRoomMasterID = placement.RelatedRoomMasterID;
			if (ticket.RelatedBuildingPartMasterID == 0)
				ticket.RelatedBuildingPartMasterID = placement.RelatedAssetMasterID;
			if (ticket.FloorMasterID == 0)
				ticket.FloorMasterID = placement.FloorMasterID;
			if (ticket.DrawingMasterID == 0)
			{
				ticket.DrawingMasterID = placement.DrawingMasterID;
				ticket.MapX = placement.MapX ?? 0;
				ticket.MapY = placement.MapY ?? 0;
			}
			ticket.LotMasterID ??= placement.RelatedLotMasterID > 0 ? placement.RelatedLotMasterID : null;
			ticket.Latitude ??= placement.Latitude;
			ticket.Longitude ??= placement.Longitude;
			ticket.PlacementDescription ??= placement.PlacementDescription;
		}

		Ticket NewTicket()
		{
			var ticket = new Ticket { MasterID = c.NextId(), Created = DateTime.UtcNow, HDStatus = HelpDeskStatusEnum.New, DeadlineDaysAfter = 3, LayerData = new List<LayerFieldInstanceMobile>() };
			ticket.Number = "T-" + ticket.MasterID;
			ticket.GUID = Guid.NewGuid().ToString();
			return ticket;
		}

		// Completes a new ticket with what the server knows (topic, reporter, placement names) and stores it.
		void Reported(Ticket ticket, List<MobilePhoto> photos)
		{
			ticket.TopicName = Store.Find(c.Topics, t => t.MasterId, ticket.TopicMasterID, "topic").Name;
			ticket.RegisteredBy = me.Name;
			ticket.UserName = me.Name;
			ticket.UserEmail = me.Email;
			ticket.UserPhoneNo = me.PhoneNumber;
			ticket.BuildingName = BuildingOrNull(ticket.RelatedBuildingMasterID)?.Name;
			ticket.RoomName = RoomOrNull(ticket.RelatedRoomMasterID) is Room room ? RoomName(room) : null;
			ticket.BuildingPartName = AssetOrNull(ticket.RelatedBuildingPartMasterID)?.Name;
			ticket.Log.Add(Entry("Reported by", null, photos));
			c.Tickets.Add(ticket);
		}
		#endregion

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
				ObjectType = CalbedexFmObjectTypeEnum.TicketMobile,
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
				ObjectType = CalbedexFmObjectTypeEnum.TicketMobile,
				Report = PlacedReport(t.TopicName, t.Number, header, t.RelatedBuildingMasterID, t.RelatedRoomMasterID, t.RelatedBuildingPartMasterID, t.DrawingMasterID, t.FloorMasterID, t.MapX, t.MapY, t.Log),
				TicketMobile = mobile
			};
		}
	}
}
