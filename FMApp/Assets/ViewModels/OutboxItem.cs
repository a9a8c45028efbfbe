/*
 * Turns a pending asset action or meter measurement action into the time, title and detail text of
 * one outbox entry. Both constructors build the detail the same way from placement names taken
 * from caches. When room, floor and building are all blank, the detail is a translated Without
 * placement text; otherwise the labelled room, floor and building parts are joined with " - ". The
 * asset form adds a description line and a classification to the title. The measurement form adds
 * the meter number.
 */
using System;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Utilities;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Measurements.Caching;
using FM.Rooms.Caching;
using FM.Service;


namespace FMApp.Assets.ViewModels
{
    public class OutboxItem
    {
        public DateTime Created { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }


        /// <summary>
        /// The room is looked up only for a positive ID, and the floor only through a found room.
        /// Example: room A1, no floor and building B give "Room: A1 - Building: B", with translated
        /// labels.
        /// </summary>
        public OutboxItem(AssetAction action)
        {
            Created = action.Created;
            AssetMobile asset = action.Data;

            //Find room & floor
            RoomMobile room = asset.RelatedRoomMasterID > 0 ? RoomReportCache.Instance.GetRoom(asset.RelatedRoomMasterID) : null;
            FloorInfo floor = room != null ? FM.Common.Caching.FloorCache.Instance.GetFloor(room.FloorMasterId) : null;
            var building = "";
            if (!string.IsNullOrWhiteSpace(asset?.BuildingName))
            {
                building = asset?.BuildingName;
            }

            // The description can still be appended after the Without placement text.
            Detail = "";
            if (string.IsNullOrWhiteSpace(floor?.Name) && (string.IsNullOrWhiteSpace(room?.Name) && string.IsNullOrWhiteSpace(building)))
            {
                Detail = L.T("Without placement");
            }

            if (!string.IsNullOrWhiteSpace(room?.Name))
            {
                Detail += L.T("Room") + ": " + room.Name;
            }

            if (!string.IsNullOrWhiteSpace(floor?.Name))
            {
                // A separator is added only after an earlier part, so the text never starts with "
                // - ".
                if (!string.IsNullOrWhiteSpace(Detail))
                {
                    Detail += " - ";
                }

                Detail += L.T("Floor") + ": " + floor.Name;
            }

            if (!string.IsNullOrWhiteSpace(building))
            {
                if (!string.IsNullOrWhiteSpace(Detail))
                {
                    Detail += " - ";
                }

                Detail += L.T("Building") + ": " + building;
            }

            // The description goes on its own line, after a newline.
            string description = asset.Description;
            if (!string.IsNullOrWhiteSpace(description))
            {
                if (!string.IsNullOrWhiteSpace(Detail))
                {
                    Detail += "\n";
                }

                Detail += L.T("Description") + ": " + description;
            }

            // A classification name, when found, is appended in parentheses, e.g. "Pump
            // (Heating)".
            string title = asset.Name;
            if (string.IsNullOrWhiteSpace(title))
            {
                title = L.T("<Name missing>");
            }

            ClassificationMobile classification = UserCache.Instance.AssetHierarchyCache.GetClassification(asset.ClassificationMasterID);
            if (!string.IsNullOrWhiteSpace(classification?.Name))
            {
                title += " (" + classification.Name + ")";
            }

            Title = title;
        }

        /// <summary>
        /// Returns early on a null action, a missing meter ID or no report entry, leaving Title and
        /// Detail null.
        /// </summary>
        public OutboxItem(MeasurementAction action)
        {
            if (action == null)
            {
                return;
            }

            Created = action.Created;

            var meterMasterID = action?.Data?.MeterMasterID;
            if (!meterMasterID.HasValue)
            {
                return;
            }

            var assetReportEntry = UserCache.Instance.AssetReportCache.GetAssetReportEntriesFromMeterMasterIDs(new System.Collections.Generic.List<int> { meterMasterID.Value }).FirstOrDefault();
            if (assetReportEntry == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(assetReportEntry?.Data?.Report?.CombinedTitle))
            {
                Title = assetReportEntry.Data.Report.CombinedTitle;
            }

            //Values
            string building = string.Empty;
            if (!string.IsNullOrWhiteSpace(assetReportEntry?.Data?.Asset?.BuildingName))
            {
                building = assetReportEntry?.Data?.Asset?.BuildingName;
            }

            string floorName = string.Empty;
            FloorInfo floor = null;
            // The floor comes from the report placement, not from a room as in the asset
            // constructor.
            if (assetReportEntry?.Data?.Report?.Placement?.FloorMasterID != null)
            {
                floor = FM.Common.Caching.FloorCache.Instance.GetFloor(assetReportEntry.Data.Report.Placement.FloorMasterID);
            }

            if (!string.IsNullOrWhiteSpace(floor?.Name))
            {
                floorName = floor?.Name;
            }

            string roomName = string.Empty;
            if (!string.IsNullOrWhiteSpace(assetReportEntry?.Data?.Asset?.RoomName))
            {
                roomName = assetReportEntry?.Data?.Asset?.RoomName;
            }

            string meterNumber = string.Empty;
            // The meter number is taken only when the first line of the first body part has the
            // translated Meter number key.
            if (assetReportEntry?.Data?.Report?.BodyParts?.FirstOrDefault()?.ReportLines?.FirstOrDefault()?.Key == L.T("Meter number"))
            {
                meterNumber = assetReportEntry?.Data?.Report?.BodyParts?.FirstOrDefault()?.ReportLines?.FirstOrDefault()?.Value;
            }

            var detail = "";
            if (string.IsNullOrWhiteSpace(floorName) && string.IsNullOrWhiteSpace(roomName) && string.IsNullOrWhiteSpace(building))
            {
                detail = L.T("Without placement");
            }

            if (!string.IsNullOrWhiteSpace(roomName))
            {
                detail += L.T("Room") + ": " + roomName;
            }

            if (!string.IsNullOrWhiteSpace(floorName))
            {
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    detail += " - ";
                }

                detail += L.T("Floor") + ": " + floorName;
            }

            if (!string.IsNullOrWhiteSpace(building))
            {
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    detail += " - ";
                }

                detail += L.T("Building") + ": " + building;
            }

            // Unlike the description, the meter number joins with " - ", e.g. "Building: B - Meter
            // number: 123".
            if (!string.IsNullOrWhiteSpace(meterNumber))
            {
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    detail += " - ";
                }

                detail += L.T("Meter number") + ": " + meterNumber;
            }

            Detail = detail;
        }
    }
}
