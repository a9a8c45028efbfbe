// Stands in for the Calbedex FM MobileService, work orders: folders counted by their rules, folder lists, filter items,
// the work-order report, and the changes the app's WorkOrderAction sends (edit, status actions, notes, messages, time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		static readonly WorkOrderStatusEnum[] Closed = { WorkOrderStatusEnum.Completed, WorkOrderStatusEnum.Complete, WorkOrderStatusEnum.Rejected, WorkOrderStatusEnum.Cancelled };

		#region Folders and lists
		public WorkOrderFolders GetWorkOrderFolders()
		{
			return new WorkOrderFolders
			{
				Folders = c.Folders.Select(f =>
				{
					var folder = (WorkOrderFolder)Server.Plain(f, typeof(WorkOrderFolder));
					folder.CountNumber = f.IsHeader ? 0 : FolderItems(f).Count();
					folder.Count = f.IsHeader ? "" : folder.CountNumber.ToString();
					return folder;
				}).ToList()
			};
		}

		public List<WorkOrderCompactItem> GetWorkOrderFolder(int folderID)
		{
			var folder = Store.Find(c.Folders, f => f.FolderID, folderID, "folder");
			return FolderItems(folder).Select(o => o is WorkOrder w ? CompactItem(w) : CompactItem((Ticket)o)).ToList();
		}

		IEnumerable<object> FolderItems(Folder folder)
		{
			if (folder.IsHeader)
				return Enumerable.Empty<object>();
			if (folder.ObjectType == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry || folder.TicketStatuses.Any())
				return c.Tickets.Where(t => (!folder.TicketStatuses.Any() || folder.TicketStatuses.Contains(t.HDStatus))
					&& InScope(folder.Scope, t.AssignedUserMasterID, t.AssignedSectionMasterID, t.RegisteredBy)
					&& (!folder.OverdueOnly || Deadline(t) < DateTime.UtcNow)).OrderBy(t => t.Created);
			return c.WorkOrders.Where(w => (!folder.Statuses.Any() || folder.Statuses.Contains(w.Status))
				&& InScope(folder.Scope, w.AssignedUserMasterID, w.AssignedSectionMasterID, null, w.AssignedCompanyMasterID)
				&& (!folder.OverdueOnly || w.EndDate.Date < DateTime.UtcNow.Date && !Closed.Contains(w.Status))).OrderBy(w => w.EndDate);
		}

		bool InScope(string scope, int userID, int sectionID, string reporter, int companyID = 0)
		{
			switch (scope)
			{
				case "Me": return userID == me.MasterID;
				case "MySection": return sectionID == me.SectionID && me.SectionID > 0;
				case "MyCompany": return companyID == me.CompanyMasterID && me.CompanyMasterID > 0;
				case "Reported": return string.Equals(reporter, me.Email, StringComparison.OrdinalIgnoreCase) || reporter == me.Name;
				default: return true;
			}
		}

		// The work orders on a scanned object (asset, room or building), the latest deadline first.
		public List<WorkOrderListItem> GetWorkOrderHistory(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			Func<WorkOrder, bool> on;
			if (IsAsset(objectType))
				on = w => w.RelatedBuildingPartMasterID == c.Asset(masterID).MasterID;
			else if (objectType == CalbedexFmObjectTypeEnum.Room)
				on = w => w.RelatedRoomMasterID == c.Room(masterID).MasterID;
			else if (objectType == CalbedexFmObjectTypeEnum.Building)
				on = w => w.RelatedBuildingMasterID == c.Building(masterID).MasterID;
			else
				throw new Fault("UnknownObject", "No history of type " + objectType);
			return c.WorkOrders.Where(on).OrderByDescending(w => w.EndDate).Select(w => new WorkOrderListItem
			{
				MasterID = w.MasterID, Title = w.Name, Description = w.Description ?? "", Related = Placement(w.RelatedBuildingMasterID, w.RelatedRoomMasterID, w.RelatedBuildingPartMasterID),
				Status = StatusText(w.Status), DisplayDate = Date(w.EndDate), SortDate = w.EndDate, WorkOrderNumber = w.Number
			}).ToList();
		}

		// A folder of the work-order kind may list tickets (the building's tickets, 519): a ticket's item is the ticket's.
		public List<FilterItemRPC> GetWorkOrderFilterItems(List<int> masterIDs)
		{
			return masterIDs.Select(id => c.Tickets.Any(t => t.MasterID == id) ? GetHelpDeskEntryFilterItems(new List<int> { id }).Single() : WorkOrderFilterItem(c.WorkOrder(id))).ToList();
		}

		FilterItemRPC WorkOrderFilterItem(WorkOrder w)
		{
			var item = FilterItem(CompactItem(w));
			var asset = AssetOrNull(w.RelatedBuildingPartMasterID);
			item.DisciplineMasterIDs = asset?.DisciplineMasterIDs ?? new List<int>();
			item.AdviserDisciplines = string.Join(", ", item.DisciplineMasterIDs.Select(d => c.Disciplines.FirstOrDefault(x => x.MasterID == d)?.Name));
			item.SectionMasterID = w.AssignedSectionMasterID;
			return item;
		}

		static FilterItemRPC FilterItem(WorkOrderCompactItem i)
		{
			return new FilterItemRPC
			{
				MasterID = i.MasterID, ObjectType = i.ObjectType, Title = i.Title, Status = i.Status, ResponsibleUser = i.ResponsibleUser,
				ResponsibleCompany = i.ResponsibleCompany, Placement = i.Placement, PlacementPrecision = i.PlacementPrecision,
				HelpDeskDescription = i.HelpDeskDescription, HelpDeskReporter = i.HelpDeskReporter, SortDate = i.SortDate, StatusInt = i.StatusInt,
				PriorityMasterID = i.PriorityMasterID, RelatedBuildingMasterIDs = i.RelatedBuildingMasterIDs, AdviserDisciplines = "",
				DisciplineMasterIDs = new List<int>()
			};
		}

		WorkOrderCompactItem CompactItem(WorkOrder w)
		{
			var building = BuildingOrNull(w.RelatedBuildingMasterID);
			var priority = c.Priorities.FirstOrDefault(p => p.MasterID == w.PriorityMasterID);
			return new WorkOrderCompactItem
			{
				MasterID = w.MasterID,
				Color = Color(priority?.Color),
				Title = w.Name,
				IdentificationField = w.Number,
				WorkOrderDate = Date(w.EndDate),
				Status = StatusText(w.Status),
				ResponsibleUser = w.AssignedUserMasterID > 0 ? UserName(w.AssignedUserMasterID) : SectionName(w.AssignedSectionMasterID),
				ResponsibleCompany = CompanyName(w.AssignedCompanyMasterID),
				Placement = Placement(w.RelatedBuildingMasterID, w.RelatedRoomMasterID, w.RelatedBuildingPartMasterID),
				PlacementPrecision = w.RelatedBuildingPartMasterID > 0 ? "Asset" : w.RelatedRoomMasterID > 0 ? "Room" : w.RelatedBuildingMasterID > 0 ? "Building" : "",
				HelpDeskDescription = "",
				HelpDeskReporter = "",
				ObjectType = CalbedexFmObjectTypeEnum.WorkOrderMobile,
				SortDate = w.EndDate,
				StatusInt = (int)w.Status,
				PriorityMasterID = w.PriorityMasterID,
				RelatedEstateMasterIDs = building == null ? new List<int>() : new List<int> { building.EstateMasterID },
				RelatedBuildingMasterIDs = building == null ? new List<int>() : new List<int> { building.MasterID },
				Latitude = w.Latitude != 0 ? w.Latitude : building?.Latitude ?? double.NaN,
				Longitude = w.Longitude != 0 ? w.Longitude : building?.Longitude ?? double.NaN
			};
		}

		// "#RRGGBB" → 0xAARRGGBB
		static uint Color(string color)
		{
			return string.IsNullOrEmpty(color) ? 0 : 0xFF000000 | uint.Parse(color.TrimStart('#'), NumberStyles.HexNumber);
		}

		static string StatusText(Enum status)
		{
			var name = status.ToString();
			return string.Concat(name.Select((ch, i) => i > 0 && char.IsUpper(ch) ? " " + char.ToLower(ch) : ch.ToString()));
		}
		#endregion

		#region Report
		static bool IsWorkOrder(CalbedexFmObjectTypeEnum type) => type == CalbedexFmObjectTypeEnum.OAM_WorkOrder || type == CalbedexFmObjectTypeEnum.WorkOrderMobile || type == CalbedexFmObjectTypeEnum.WorkOrder;

		// The floor plan names its tickets PeriodicalInspection.
		static bool IsTicket(CalbedexFmObjectTypeEnum type) => type == CalbedexFmObjectTypeEnum.OAM_HelpDeskEntry || type == CalbedexFmObjectTypeEnum.TicketMobile || type == CalbedexFmObjectTypeEnum.Ticket
			|| type == CalbedexFmObjectTypeEnum.PeriodicalInspection;

		public ResponsePMReport GetPMReport(int masterID, CalbedexFmObjectTypeEnum objectType)
		{
			if (IsWorkOrder(objectType))
				return WorkOrderReport(c.WorkOrder(masterID));
			if (IsTicket(objectType))
				return TicketReport(c.Ticket(masterID));
			// An asset's recurring work order is the work order that holds the plan.
			if (objectType == CalbedexFmObjectTypeEnum.PreventiveMaintenanceWorkOrder && c.WorkOrder(masterID) is WorkOrder plan && Recurring(plan))
				return WorkOrderReport(plan);
			throw new Fault("UnknownObject", "No work-order reports of type " + objectType);
		}

		ResponsePMReport WorkOrderReport(WorkOrder w)
		{
			var priority = c.Priorities.FirstOrDefault(p => p.MasterID == w.PriorityMasterID);
			var lines = new List<ViewReportLine>
			{
				Line("Status", StatusText(w.Status)),
				Line("Type", StatusText(w.Type)),
				priority == null ? null : new ViewReportLine { Key = "Priority", Value = priority.Name, PriorityColor = Color(priority.Color), MasterIds = new List<int>(), LinkValue = "" },
				Line("Deadline", Date(w.EndDate)),
				Line("Duration", w.Duration + (w.Duration == 1 ? " day" : " days")),
				Line("Responsible", w.AssignedUserMasterID > 0 ? UserName(w.AssignedUserMasterID) : SectionName(w.AssignedSectionMasterID)),
				w.AssignedCompanyMasterID > 0 ? Line("Company", CompanyName(w.AssignedCompanyMasterID)) : null,
				c.ServiceAgreements.FirstOrDefault(a => a.MasterID == w.AssignedServiceAgreementMasterID) is RPC_ServiceAgreement agreement ? Line("Service agreement", agreement.Name, ReportLineTypeEnum.ServiceAgreement, agreement.MasterID) : null,
				w.AssignedAccountMasterID > 0 ? Line("Account", c.Accounts.FirstOrDefault(a => a.MasterID == w.AssignedAccountMasterID)?.Name) : null,
				w.AssignedProjectMasterID > 0 ? Line("Project", c.Projects.FirstOrDefault(p => p.MasterID == w.AssignedProjectMasterID)?.Name) : null,
				Line("Description", w.Description),
				w.PreventivePlanMobile != null ? Line("Repetition", GetDescriptionText(w.PreventivePlanMobile)) : null,
				Line("Time registered", w.Log.Sum(l => l.Minutes) + " min")
			};
			var mobile = (WorkOrderMobile)Server.Plain(w, typeof(WorkOrderMobile));
			mobile.Photos = new List<MobilePhoto>();
			mobile.IsEditable = me.AllowEditPreventiveMaintenance && !Closed.Contains(w.Status);
			return new ResponsePMReport
			{
				MasterID = w.MasterID,
				ObjectType = CalbedexFmObjectTypeEnum.WorkOrderMobile,
				Report = PlacedReport(w.Name, w.Number, Header("Work order", lines.ToArray()), w.RelatedBuildingMasterID, w.RelatedRoomMasterID, w.RelatedBuildingPartMasterID, w.DrawingMasterID, w.FloorMasterID, w.MapX, w.MapY, w.Log),
				WorkOrderMobile = mobile
			};
		}

		// A report with its header, a "Placement" part (the app puts the plan position under it) and the log, newest first.
		ViewReport PlacedReport(string title, string number, ViewHeaderPart header, int buildingID, int roomID, int assetID, int drawingID, int floorID, double x, double y, List<LogEntry> log)
		{
			var room = RoomOrNull(roomID);
			var placement = new ViewBodyPart
			{
				EntryTitle = "Placement",
				EntryDateString = "",
				ReportLines = new List<ViewReportLine>
				{
					Line("Building", BuildingOrNull(buildingID)?.Name),
					room == null ? null : Line("Floor", FloorOrNull(room.FloorMasterId)?.Name),
					room == null ? null : Line("Room", RoomName(room)),
					AssetOrNull(assetID) is AssetMobile asset ? Line("Asset", asset.Name, ReportLineTypeEnum.Asset, asset.MasterID) : null
				}.Where(l => l != null).ToList(),
				Attachments = new List<ViewCommentAttachmentBase>()
			};
			var bodies = new List<ViewBodyPart> { placement };
			bodies.AddRange(log.OrderByDescending(l => l.Date).Select(l => new ViewBodyPart
			{
				EntryDate = l.Date,
				EntryDateString = l.Date.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture),
				EntryTitle = (l.Title + " " + UserName(l.UserMasterID)).Trim(),
				ViewBodyPartType = ViewBodyPartTypeEnum.Unknown,
				ReportLines = new[]
				{
					string.IsNullOrEmpty(l.Text) ? null : Line("", l.Text, l.Internal ? ReportLineTypeEnum.Internal : ReportLineTypeEnum.Normal),
					l.Minutes > 0 ? Line("Time", l.Minutes + " min" + (l.TimeAccountMasterID > 0 ? " (" + c.TimeAccounts.FirstOrDefault(a => a.MasterID == l.TimeAccountMasterID)?.Name + ")" : "")) : null
				}.Where(r => r != null).ToList(),
				Attachments = l.PhotoMasterIDs.Select(PhotoAttachment).ToList()
			}));
			if (room != null && drawingID == 0)
			{
				drawingID = DefaultDrawing(room.FloorMasterId);
				(x, y) = (room.MapX, room.MapY);
			}
			var report = Report(title, number, new List<ViewHeaderPart> { header }, bodies);
			if (drawingID > 0)
				report.Placement = new ViewPlacement { DrawingMasterID = drawingID, BuildingMasterID = buildingID, FloorMasterID = floorID > 0 ? floorID : room?.FloorMasterId ?? 0, MapPositionX = x, MapPositionY = y, Image2DNearUrl = "", Image2DFarUrl = "", Image3DUrl = "", HasAccess = true };
			return report;
		}

		ViewCommentAttachmentBase PhotoAttachment(int photoID)
		{
			var url = PhotoUrl(photoID);
			return new ViewCommentAttachmentBase { ID = photoID, DataUrl = url, RemoteFileUrl = url, RemoteFileName = PhotoName(photoID), ThumbnailUrl = url, Caption = "", FileExtension = PhotoName(photoID).Split('.')[1] };
		}

		public ResponseOfflinePMFolder GetOfflinePMFolder(int folderID)
		{
			var folder = Store.Find(c.Folders, f => f.FolderID, folderID, "folder");
			var reports = FolderItems(folder).Select(o => o is WorkOrder w ? WorkOrderReport(w) : TicketReport((Ticket)o)).ToList();
			return new ResponseOfflinePMFolder
			{
				Reports = reports,
				Photos = reports.SelectMany(r => r.Report.BodyParts).SelectMany(b => b.Attachments).Select(a => a.RemoteFileUrl).ToList()
			};
		}
		#endregion

		#region Changes
		public bool UpdateWorkOrder(WorkOrderMobile workOrder)
		{
			var stored = c.WorkOrders.FirstOrDefault(w => workOrder.MasterID > 0 ? w.MasterID == workOrder.MasterID : !string.IsNullOrEmpty(w.GUID) && w.GUID == workOrder.GUID);
			if (stored == null && workOrder.MasterID > 0)
				throw new Fault("UnknownObject", "Unknown work order: " + workOrder.MasterID);
			// The app sends a creation again when it missed the answer: the work order with that GUID stands already.
			if (stored != null && workOrder.MasterID == 0)
				return true;
			if (workOrder.Action == WorkOrderActionEnum.StartHelpDesk)
			{
				foreach (var ticket in (workOrder.RelatedHelpDeskMasterIDs ?? new List<int>()).Select(id => c.Ticket(id)))
				{
					ticket.HDStatus = HelpDeskStatusEnum.Started;
					ticket.Log.Add(Entry("Work order created by", null));
				}
			}

			if (workOrder.Action == WorkOrderActionEnum.Delete)
			{
				c.WorkOrders.Remove(stored);
				return true;
			}
			CheckPlacement(workOrder.RelatedBuildingMasterID, workOrder.RelatedRoomMasterID, workOrder.RelatedBuildingPartMasterID);
			if (stored == null)
			{
				stored = new WorkOrder { MasterID = c.NextId(), Created = DateTime.UtcNow, Status = workOrder.Status != 0 ? workOrder.Status : WorkOrderStatusEnum.New };
				stored.Number = "WO-" + stored.MasterID;
				Copy(workOrder, stored, nameof(WorkOrderMobile.MasterID), nameof(WorkOrderMobile.Status), nameof(WorkOrderMobile.Photos));
				// The form hides the deadline of a work order with a plan: its deadline is the plan's first task date.
				if (Recurring(stored))
					stored.EndDate = stored.PreventivePlanMobile.StartDateUTC;
				stored.Log.Add(Entry("Created by", null, workOrder.Photos));
				c.WorkOrders.Add(stored);
				workOrder.Photos = null;
			}
			else
			{
				if (Closed.Contains(stored.Status) && workOrder.Action != WorkOrderActionEnum.Reopen && workOrder.Action != WorkOrderActionEnum.Activate)
					throw new Fault("InvalidOperation", "Work order " + stored.Number + " is closed");
				Copy(workOrder, stored, nameof(WorkOrderMobile.MasterID), nameof(WorkOrderMobile.Status), nameof(WorkOrderMobile.Photos), nameof(WorkOrderMobile.GUID));
			}

			var action = workOrder.Action == WorkOrderActionEnum.StartHelpDesk ? workOrder.StartHelpDeskAction : workOrder.Action;
			var status = NextStatus(stored, action, workOrder.Status);
			if (status != stored.Status || workOrder.Photos?.Any() == true || !string.IsNullOrEmpty(workOrder.CompletionMessage) || workOrder.MinutesRegistered > 0)
			{
				var entry = Entry(status != stored.Status ? StatusText(action) + " by" : "Changed by", workOrder.CompletionMessage, workOrder.Photos);
				entry.Internal = workOrder.CommentMarkedInternal;
				if (workOrder.MinutesRegistered > 0)
				{
					entry.Minutes = workOrder.MinutesRegistered;
					entry.TimeAccountMasterID = workOrder.TimeAccountMasterID;
				}
				stored.Log.Add(entry);
			}
			if (!string.IsNullOrEmpty(workOrder.MessageToReporter))
				stored.Log.Add(Entry("Message to reporter from", workOrder.MessageToReporter));
			stored.Status = status;
			stored.MinutesRegistered = stored.Log.Sum(l => l.Minutes);
			if (Closed.Contains(status))
				foreach (var ticket in c.Tickets.Where(t => stored.RelatedHelpDeskMasterIDs?.Contains(t.MasterID) == true))
					ticket.HDStatus = status == WorkOrderStatusEnum.Completed ? HelpDeskStatusEnum.Completed : HelpDeskStatusEnum.Rejected;
			return true;
		}

		// The status an action leads to; an action without a status of its own (edit, save) takes the status the app sent.
		// A work order requested, answered or in progress (the report's own statuses) moves on among those.
		static WorkOrderStatusEnum NextStatus(WorkOrder w, WorkOrderActionEnum action, WorkOrderStatusEnum sent)
		{
			var external = w.AssignedCompanyMasterID > 0;
			switch (action)
			{
				case WorkOrderActionEnum.Start: return w.Status == WorkOrderStatusEnum.Requested ? WorkOrderStatusEnum.InProgress : WorkOrderStatusEnum.Started;
				case WorkOrderActionEnum.Activate: return WorkOrderStatusEnum.Activated;
				case WorkOrderActionEnum.StartOrOrder: return external ? WorkOrderStatusEnum.OrderedAwaitingExternal : WorkOrderStatusEnum.Started;
				case WorkOrderActionEnum.Order:
				case WorkOrderActionEnum.OrderWorkOrder: return w.Status == WorkOrderStatusEnum.Answered || w.Status == WorkOrderStatusEnum.ProposalApproved ? WorkOrderStatusEnum.Ordered : WorkOrderStatusEnum.OrderedAwaitingExternal;
				case WorkOrderActionEnum.CancelExternalOrder: return WorkOrderStatusEnum.NewAwaitingOrder;
				case WorkOrderActionEnum.ExternalApproveOrder: return WorkOrderStatusEnum.OrderedApprovedByExternal;
				case WorkOrderActionEnum.ExternalRejected: return WorkOrderStatusEnum.RejectedByExternal;
				case WorkOrderActionEnum.ExternalSendToDispatcher: return WorkOrderStatusEnum.OrderedApprovedByExternal;
				case WorkOrderActionEnum.EmployeeCompleteAndSendToDispatcher: return WorkOrderStatusEnum.EmployeeCompletedAwaitingDispatcher;
				case WorkOrderActionEnum.EmployeeCompletionAcceptedByDispatcher:
				case WorkOrderActionEnum.ExternalCompleted: return WorkOrderStatusEnum.WaitingForApproval;
				case WorkOrderActionEnum.DispatcherRejectEmployeeCompletion: return WorkOrderStatusEnum.EmployeeCompletionRejected;
				case WorkOrderActionEnum.RejectCompletion: return WorkOrderStatusEnum.ExternalCompletionRejected;
				case WorkOrderActionEnum.CompleteAndClose:
				case WorkOrderActionEnum.AcceptCompletion:
				case WorkOrderActionEnum.Finish: return WorkOrderStatusEnum.Completed;
				case WorkOrderActionEnum.RejectAndClose:
				case WorkOrderActionEnum.Reject: return WorkOrderStatusEnum.Rejected;
				case WorkOrderActionEnum.Cancel: return WorkOrderStatusEnum.Cancelled;
				case WorkOrderActionEnum.Reopen: return external ? WorkOrderStatusEnum.StartedExternal : WorkOrderStatusEnum.Started;
				default: return sent != 0 ? sent : w.Status;
			}
		}

		public bool AddInformationForWorkOrder(WorkOrderMobile workOrder)
		{
			var entry = Entry("Note by", workOrder.CompletionMessage, workOrder.Photos);
			entry.Internal = workOrder.CommentMarkedInternal;
			c.WorkOrder(workOrder.MasterID).Log.Add(entry);
			return true;
		}

		public bool SendMessageForWorkOrder(WorkOrderMobile workOrder)
		{
			var stored = c.WorkOrder(workOrder.MasterID);
			if (!string.IsNullOrEmpty(workOrder.MessageToReporter))
				stored.Log.Add(Entry("Message to reporter from", workOrder.MessageToReporter, workOrder.Photos));
			if (!string.IsNullOrEmpty(workOrder.MessageToExternal))
				stored.Log.Add(Entry("Message to " + CompanyName(stored.AssignedCompanyMasterID) + " from", workOrder.MessageToExternal, workOrder.Photos));
			if (!string.IsNullOrEmpty(workOrder.MessageToCustomer))
				stored.Log.Add(Entry("Message to customer from", workOrder.MessageToCustomer, workOrder.Photos));
			return true;
		}

		public bool AssignToEmployeeForWorkOrder(WorkOrderMobile workOrder)
		{
			var stored = c.WorkOrder(workOrder.MasterID);
			var employee = Store.Find(c.Users, u => u.MasterID, workOrder.AssignedCompanyUserMasterID, "employee");
			stored.AssignedCompanyUserMasterID = employee.MasterID;
			stored.Log.Add(Entry("Assigned to " + employee.Name + " by", workOrder.CompletionMessage, workOrder.Photos));
			return true;
		}

		public bool AddTimeConsumptionForWorkOrder(TimeConsumptionMobile timeConsumption)
		{
			var stored = c.WorkOrder(timeConsumption.WorkOrderMasterID);
			if (timeConsumption.TimeAccountMasterID > 0)
				Store.Find(c.TimeAccounts, a => a.MasterID, timeConsumption.TimeAccountMasterID, "time account");
			var entry = Entry("Time registered by", timeConsumption.Description);
			entry.Minutes = timeConsumption.Amount;
			entry.TimeAccountMasterID = timeConsumption.TimeAccountMasterID;
			stored.Log.Add(entry);
			stored.MinutesRegistered = stored.Log.Sum(l => l.Minutes);
			return true;
		}

		// The organisation the work-order and ticket forms pick from; an external user's own company's employees.
		public ResponseOrganisationStructure GetOrganisationStructure()
		{
			return new ResponseOrganisationStructure
			{
				Sections = c.Sections,
				Users = c.Users.Where(u => u.SectionID > 0).Select(u => new SectionUser { MasterID = u.MasterID, Name = u.Name, Email = u.Email, SectionID = u.SectionID, PhoneNumber = u.PhoneNumber ?? "" }).ToList(),
				Accounts = c.Accounts,
				Projects = c.Projects,
				Companies = c.Companies,
				Priorities = c.Priorities.OrderBy(p => p.Value).Select(p => p.Name).ToList(),
				WorkOrderTypes = Enum.GetNames(typeof(WorkOrderTypeEnum)).ToList(),
				ServiceContracts = c.ServiceAgreements.Select(a => new RPC_ServiceAgreement
				{
					MasterID = a.MasterID, Name = a.Name, CompanyName = a.CompanyName, CompanyMasterID = a.CompanyMasterID,
					Report = Report(a.Name, "", new List<ViewHeaderPart>
					{
						Header("Service agreement", Line("Company", a.CompanyName), Line("Work orders", string.Join(", ", c.WorkOrders.Where(w => w.AssignedServiceAgreementMasterID == a.MasterID).Select(w => w.Number + " " + w.Name))))
					}, new List<ViewBodyPart>())
				}).ToList(),
				Language = c.Language,
				OwnCompanyEmployees = me.CompanyMasterID > 0 ? c.Users.Where(u => u.CompanyMasterID == me.CompanyMasterID).Select(u => new CompanyUserMobile { MasterID = u.MasterID, Name = u.Name, Email = u.Email }).ToList() : new List<CompanyUserMobile>(),
				WorkOrderPriorities = c.Priorities,
				AllTopics = c.Topics
			};
		}

		public List<TimeAccountMobile> GetTimeAccountMobiles()
		{
			return c.TimeAccounts;
		}

		// The account last used on the work order, else the first account.
		public int GetDefaultTimeAccountMobileMasterID(int workOrderMasterID)
		{
			var used = c.WorkOrder(workOrderMasterID).Log.LastOrDefault(l => l.TimeAccountMasterID > 0)?.TimeAccountMasterID;
			return used ?? c.TimeAccounts.FirstOrDefault()?.MasterID ?? 0;
		}

		public string GetDescriptionText(PreventivePlanMobile plan)
		{
			string every(string unit) => plan.Interval <= 1 ? "Every " + unit : "Every " + plan.Interval + " " + unit + "s";
			string text;
			switch (plan.IntervalType)
			{
				case PlanIntervalMobileTypeEnum.Day:
					text = every("day");
					break;
				case PlanIntervalMobileTypeEnum.Week:
					var days = (plan.Weekdays ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(d => ((DayOfWeek)int.Parse(d)).ToString()).ToList();
					text = every("week") + (days.Any() ? " on " + string.Join(", ", days) : "");
					break;
				case PlanIntervalMobileTypeEnum.Month:
					text = every("month") + " on day " + (plan.MonthRepeatOnDay > 0 ? plan.MonthRepeatOnDay : plan.StartDateUTC.Day);
					break;
				case PlanIntervalMobileTypeEnum.Year:
					text = every("year") + " on " + new DateTime(2000, Math.Max(1, plan.YearRepeatOnMonth), Math.Max(1, plan.YearRepeatOnDayOfMonth)).ToString("d MMMM", CultureInfo.InvariantCulture);
					break;
				default:
					return "Does not repeat";
			}
			text += ", starting " + Date(plan.StartDateUTC);
			if (plan.EndDateUTC is DateTime end)
				text += ", until " + Date(end);
			return text + ", " + plan.Duration + (plan.Duration == 1 ? " day" : " days") + " to complete";
		}

		LogEntry Entry(string title, string text, List<MobilePhoto> photos = null)
		{
			return new LogEntry { Date = DateTime.UtcNow, UserMasterID = me.MasterID, Title = title, Text = text, PhotoMasterIDs = (photos ?? new List<MobilePhoto>()).Where(p => p?.Data != null).Select(p => AddPhoto(CalbedexFmObjectTypeEnum.OAM_WorkOrderLog, 0, p.Data)).ToList() };
		}

		int AddPhoto(CalbedexFmObjectTypeEnum type, int objectID, byte[] data)
		{
			var photo = new Photo { MasterID = c.NextId(), ObjectType = type, ObjectMasterID = objectID, Data = data };
			c.Photos.Add(photo);
			return photo.MasterID;
		}

		void CheckPlacement(int buildingID, int roomID, int assetID)
		{
			if (buildingID > 0)
				c.Building(buildingID);
			if (roomID > 0)
				c.Room(roomID);
			if (assetID > 0)
				c.Asset(assetID);
		}

		// Copies the contract members the app sends onto the stored record.
		static void Copy<T>(T from, T to, params string[] except)
		{
			foreach (var p in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && !except.Contains(p.Name)))
				p.SetValue(to, p.GetValue(from));
		}
		#endregion
	}
}
