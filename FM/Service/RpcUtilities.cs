/*
 * Static helpers that create blank asset, ticket and work order records for the mobile client,
 * turn a ticket into a new work order, and render helpdesk object info as text. The factory
 * methods give each record a fresh GUID and empty lists. The ticket and work order factories also
 * fill the assignment fields from the current user in the organisation cache. The title and detail
 * text both look the building up in BuildingCache, so they depend on that cache being filled.
 * GetFormattedDescription joins them into one Xamarin.Forms FormattedString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Geometry2D;
using Common.Models;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using FM.Common.Helpers;
using Xamarin.Forms;

namespace FM.Service
{
    public static class RpcUtilities
    {
        /// <summary>
        /// Latitude goes into the first component and longitude into the second.
        /// </summary>
        public static Double2 CoordinateToDouble2(Coordinate coor)
        {
            return new Double2(coor.Latitude, coor.Longitude);
        }


        public static AssetMobile GetNewAsset()
        {
            var retval = new AssetMobile();
            retval.GUID = Guid.NewGuid().ToString();
            retval.LayerData = new List<LayerFieldInstanceMobile>();
            // Seeds the classification with the value UserConfig holds as last used.
            retval.ClassificationMasterID = UserConfig.Instance.LastUsedClassificationMasterID;
            return retval;
        }

        public static TicketMobile GetEmptyTicket()
        {
            var ret = new TicketMobile();
            ret.GUID = Guid.NewGuid().ToString();
            ret.LayerData = new List<LayerFieldInstanceMobile>();
            ret.Action = WorkOrderActionEnum.Edit;
            ret.HDStatus = HelpDeskStatusEnum.New;
            // When no current user is found, both assignment IDs fall back to 0.
            var currentUser = UserCache.Instance.OrganisationCache.FindCurrentUser();
            ret.AssignedUserMasterID = currentUser?.MasterID ?? 0;
            ret.AssignedSectionMasterID = currentUser?.SectionID ?? 0;
            return ret;
        }

        public static WorkOrderMobile GetEmptyWorkOrder()
        {
            var ret = new WorkOrderMobile();
            ret.GUID = Guid.NewGuid().ToString();
            ret.WorkOrderLayerData = new List<LayerFieldInstanceMobile>();
            ret.Action = WorkOrderActionEnum.Edit;
            ret.Status = WorkOrderStatusEnum.New;
            ret.Duration = 1;
            ret.EndDate = DateTime.Now;
            var currentUser = UserCache.Instance.OrganisationCache.FindCurrentUser();
            ret.AssignedUserMasterID = currentUser?.MasterID ?? 0;
            ret.AssignedSectionMasterID = currentUser?.SectionID ?? 0;
            ret.MinutesRegistered = -1;
            ret.HelpdeskInfos = new List<HelpdeskObjectInfo>();
            ret.IsEditable = true;
            ret.Accounts = new List<AccountMobile>();
            return ret;
        }

        /// <summary>
        /// A null ticket yields a work order with plain default fields, not the prepared one from
        /// GetEmptyWorkOrder.
        /// </summary>
        public static WorkOrderMobile ToWorkOrder( this TicketMobile hd)
        {
            if(hd==null)
            {
                return new WorkOrderMobile();
            }
            // The name is built as "Topic: description", with the description cut to its first 60
            // characters plus "...". For example, topic "Leak" and an 80-character description
            // give "Leak: " followed by 60 characters and "...". With no topic the name begins
            // with a space.
            string name = string.Empty;
            if (hd.TopicName != null)
            {
                name = hd.TopicName + ":";
            }
            if (hd.Description != null)
            {
                if (hd.Description.Length > 60)
                {
                    name = name + " " + hd.Description.Substring(0, 60) + "...";
                }
                else
                {
                    name = name + " " + hd.Description;
                }
            }
            // "\r\n" is replaced before the single characters so that a Windows line break becomes
            // one space, not two.
            name = name.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
            // A negative deadline is clamped to 0. The clamp is written back into the passed
            // ticket as well as used for EndDate below.
            if(hd.DeadlineDaysAfter<=0)
            {
                hd.DeadlineDaysAfter = 0;
            }
            var wo = new WorkOrderMobile()
            {
                Name = name,
                Action = WorkOrderActionEnum.StartHelpDesk,
                StartHelpDeskAction = WorkOrderActionEnum.Edit,
                Status = WorkOrderStatusEnum.New,
                RelatedBuildingMasterID = hd.RelatedBuildingMasterID,
                RelatedRoomMasterID = hd.RelatedRoomMasterID,
                RelatedBuildingPartMasterID = hd.RelatedBuildingPartMasterID,
            Description = hd.Description ?? string.Empty,
            Type=WorkOrderTypeEnum.Urgent,
            RelatedHelpDeskMasterIDs = new List<int> { hd.MasterID },
            AssignedSectionMasterID = hd.AssignedSectionMasterID,
            AssignedUserMasterID = hd.AssignedUserMasterID,
            Duration = 1,
            EndDate = DateTime.Now.Date.AddDaysKeepTimeOfDay(hd.DeadlineDaysAfter),
            MinutesRegistered = -1,
            WorkOrderLayerData = new List<LayerFieldInstanceMobile>(),
            HelpdeskInfos = new List<HelpdeskObjectInfo>(),
            IsEditable = true,
            Accounts = new List<AccountMobile>(),
			HasCostItemRows = false
            };
            // Every copied contact is marked as Reporter.
            if(hd?.ContactPersons!=null)
            {
                wo.ContactPersons = hd.ContactPersons.Select(c=>new MobileContactPerson()
                {
                    Company = c.Company,
                    CompanyMasterID = c.CompanyMasterID,
                    ContactType =ContactTypeEnum.Reporter,
                    Description = c.Description,
                    Email = c.Email,
                    MasterID = c.MasterID,
                    Name = c.Name,
                    PhoneNumber = c.PhoneNumber,
                    SectionMasterID=c.SectionMasterID
                }).ToList();
            }
            // Coordinates are copied only when both are present; otherwise the work order keeps
            // its default values.
            if (hd.Latitude!=null && hd.Longitude!=null)
            {
                wo.Latitude = hd.Latitude ?? double.NaN;
                wo.Longitude = hd.Longitude ?? double.NaN;
            }
            // The lot is copied only when the ticket has one.
            if(hd.LotMasterID!=null)
            {
                wo.RelatedLotMasterID = hd.LotMasterID.Value;
            }
            return wo;
        }
        public static FormattedString GetFormattedDescription(this HelpdeskObjectInfo m)
        {
            // The title span is bold at size 20. The detail span starts on a new line, uses the
            // platform's small label size, and is built with newlines between its lines.
            var fs = new FormattedString()
            {
                Spans =
                {
                    new Span{Text = m.GetTitle(),FontAttributes=FontAttributes.Bold,FontSize=20 },
                    new Span{Text = $"\n{m.GetDetail("\n")}",FontSize= Device.GetNamedSize(NamedSize.Small,typeof(Label))},
                }
            };
            return fs;
        }

        public static string GetTitle(this HelpdeskObjectInfo m)
        {
            // Rooms show category and name, and building parts show classification and asset
            // label. A building shows its cached name. Any other type, or a building missing from
            // the cache, gives an empty string.
            switch (m.ObjectType)
            {
                case CalbedexFmObjectTypeEnum.Room:
                    return $"{m.RoomCategory}, {m.RoomName}";
                case CalbedexFmObjectTypeEnum.Building:
                    var building = BuildingCache.Instance.GetBuilding(m.BuildingMasterId);
                    return building?.Name??"";
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return $"{m.ClassificationName}, {m.AssetLabel}";
            }

            return "";
        }
        public static string GetDetail(this HelpdeskObjectInfo m, string separator)
        {
            // Returns an empty string when the building is not cached, even for rooms and building
            // parts, so every type relies on the cache.
            var building = BuildingCache.Instance.GetBuilding(m.BuildingMasterId);
            if (building == null)
            {
                return "";
            }
            switch (m.ObjectType)
            {
                // Rooms and building parts share one format: the building's name and location,
                // then the address after the separator.
                case CalbedexFmObjectTypeEnum.Room:
                case CalbedexFmObjectTypeEnum.BP_BuildingPart:
                    return $"Placering: {building.Name}, {building.LocationName}" + separator + "Adresse: " + building.Address;
                    
                case CalbedexFmObjectTypeEnum.Building:
                    return "Lokation: " + building.LocationName + separator + "Adresse: " + building.Address;
            }
            return "";
        }
    }
}
