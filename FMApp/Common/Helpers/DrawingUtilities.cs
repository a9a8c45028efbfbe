/*
 * Supplies drawing-screen helpers: breadcrumb rich text for the selected building, floor and
 * hierarchy path; factories for callout buttons; conversion of a room's triangle XML into a
 * zoom-scaled polygon overlay; tap hit-testing of sign positions; and locations of locally cached
 * tiles. Breadcrumb builders pass their labels to a private span formatter that drops null labels
 * and puts a grey arrow between the rest. FMDrawingCalloutItem copies a SignPosition into callout
 * fields and picks its dot icon from the position's colour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Controls;
using Common.DependencyServices;
using Common.Models;
using Common.Overlay;
using Common.Utilities;
using RalsaRo.Geometry2D;
using FM.Service;
using FMApp.DependencyServices;
using TileEngine.TileProvider;
using Xamarin.Forms;
using BIMProxy;

namespace FMApp.Common.Helpers
{
    class DrawingUtilities
    {
        /// <summary>
        /// Wide layouts (landscape, or any tablet) show the building plus either the hierarchy path
        /// or the floor. Narrow phone layouts show only the floor on Android and building plus
        /// floor elsewhere.
        /// </summary>
        public static FormattedString GetFormattedDrawingBreadCrumb(BimSelection selection) {
            if (selection?.Drawing == null) {
                return GetFormattedBreadCrumbLabel(L.T("Select drawing"));
            }
            var size = DependencyService.Get<IAppUtils>().GetDeviceDimensions();
            if (size.Width > size.Height || Device.Idiom == TargetIdiom.Tablet) {
                // A null path makes this comparison false, so it takes the building-and-floor
                // branch, as does a path of two items or fewer.
                if (selection.DrawingHierarchyPath?.Count > 2) {
                    return GetFormattedBreadCrumbLabel(selection.Building.Name, selection.DrawingHierarchyPath);
                } else {
                    return GetFormattedBreadCrumbLabel(selection.Building.Name, selection.FloorFM.Name);
                }

            } else {
                if (Device.RuntimePlatform == Device.Android) {
                    return GetFormattedBreadCrumbLabel(selection.FloorFM?.Name);
                } else {
                    return GetFormattedBreadCrumbLabel(selection.Building?.Name, selection.FloorFM?.Name);
                }
            }
        }

        /// <summary>
        /// Nulls are removed before counting, so no separator is left dangling; e.g. ("B1", null,
        /// "Level 2") gives the spans "B1", " ► ", "Level 2", and no labels give an empty
        /// FormattedString.
        /// </summary>
        private static FormattedString GetFormattedBreadCrumbLabel(params string[] labels) {
            FormattedString formattedText = new FormattedString();
            List<string> texts = labels.Where(x => x != null).ToList();
            bool firstText = true;
            foreach (var text in texts) {
                if (!firstText && texts.Count > 1) {
                    formattedText.Spans.Add(new Span
                    {
                        Text = " ► ",
                        FontFamily = "Arial",
                        ForegroundColor = Color.FromHex("#C8C7CC"),

                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    });
                }
                formattedText.Spans.Add(new Span
                {
                    Text = text,
                    ForegroundColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                });
                firstText = false;
            }
            return formattedText;
        }

        /// <summary>
        /// The building name goes first, followed by each hierarchy label in list order; a null
        /// building name is dropped by the formatter.
        /// </summary>
        private static FormattedString GetFormattedBreadCrumbLabel(string buildingName, List<DrawingHierarchyItem> items) {
            var labels = new List<string> { buildingName };
            labels.AddRange(items.Select(x => x.Label));
            return GetFormattedBreadCrumbLabel(labels.ToArray());
        }

        #region Callout
        /// <summary>
        /// Each callout factory returns a new button wired to the given click action; the factories
        /// differ only in image and automation id.
        /// </summary>
        public static DrawingCalloutButton Create3DButton(Action click)
        {
            return new DrawingCalloutButton
            {
                Image = "ThreeD.png",
                AutomationID = "SecondaryButton",
                Click = click,
            };
        }

        public static DrawingCalloutButton CreatePeelButton(Action click)
        {
            return new DrawingCalloutButton
            {
                Image = "RemoveCube.png",
                AutomationID = "SecondaryButtonPeel",
                Click = click,
            };
        }

        public static DrawingCalloutButton CreateCutButton(Action click)
        {
            return new DrawingCalloutButton
            {
                Image = "Scissors.png",
                AutomationID = "SecondaryButtonCut",
                Click = click,
            };
        }

        public static DrawingCalloutButton CreateAssetButton(Action click)
        {
            return new DrawingCalloutButton
            {
                Image = "assetBtn.png",
                AutomationID = "SecondaryButtonAsset",
                Click = click,
            };
        }

        /// <summary>
        /// room.Triangles must be an XML element with space-separated "coords" and "indices"
        /// attributes. Coords are read with the invariant culture, so "." is the decimal point.
        /// Missing attributes or bad numbers throw.
        /// </summary>
        public static PolygonOverlayElement RoomToPolygon(ViewRoom room, TileProviderBase provider, Mapping2D3D drawing2Site, Mapping2D3D room2Site)
        {
            var xDoc = System.Xml.Linq.XElement.Parse(room.Triangles);

            var coords = xDoc.Attribute("coords").Value.Split(' ').Select(f => double.Parse(f, System.Globalization.CultureInfo.InvariantCulture)).ToList();

            var indices = xDoc.Attribute("indices").Value.Split(' ').Select(int.Parse).ToList();
            var points = new List<Double2>();
            // Coordinates are read as x y pairs, so "0 0 10 0 0 10" gives three points; an odd
            // count throws on coords[i + 1]. Each point is lifted from room space to 3D with
            // room2Site, then projected into drawing space with drawing2Site.
            for (int i = 0; i < coords.Count; i += 2)
            {
                var point = new Double2(coords[i], coords[i + 1]);
                var mappedPoint = drawing2Site.To2D(room2Site.To3D(point));
                points.Add(mappedPoint);
            }

            var trianglePoints = new List<Double2>();
            // Indices expand the shared point list into an explicit vertex sequence and repeat
            // shared points; e.g. "0 1 2 0 2 3" yields six vertices from four points. An index
            // past the end of points throws.
            for (int i = 0; i < indices.Count; i++)
            {
                var trianglePoint = points[indices[i]];
                trianglePoints.Add(trianglePoint);
            }

            var p = new PolygonOverlayElement(provider, trianglePoints);
            p.ScaleWithZoom = true;
            return p;
        }

        #endregion

        /// <summary>
        /// Returns every sign position whose map coordinates or latitude/longitude, each mapped
        /// through mapToCanvasSpace, lie within a zoom-dependent squared radius of the tap. Null
        /// inputs give an empty list.
        /// </summary>
        public static List<SignPosition> GetNearestRegistrations(List<SignPosition> signPositions, Double2 tapPosition,
            Func<Double2, Double2> mapToCanvasSpace, double zoomLevel)
        {
            if (signPositions == null || mapToCanvasSpace == null)
                return new List<SignPosition>();

            // Worked values: zoom 0 gives 3000, zoom 4 gives 3000 + 1 * 5000 = 8000, and zoom 8
            // gives 13000. These are compared with squared distances, so no square root is needed.
            double minimumRange = 3000 + (zoomLevel * 2 / 8) * 5000; // Zoom (0 - 8 valid) Range: warningradius passed: ~ 2.5m, warningradius max: 8m
            List<SignPosition> nearestRegistrations = new List<SignPosition>();
            foreach (var signPosition in signPositions)
            {
                if (signPosition != null)
                {
                    var pos2D = mapToCanvasSpace.Invoke(new Double2(signPosition.MapX, signPosition.MapY));
                    var gpsPos = mapToCanvasSpace.Invoke(new Double2(signPosition.Latitude, signPosition.Longitude));

                    // the squared distance between position and the tap position
                    bool insideXY = Double2.LengthSq(tapPosition, pos2D) < minimumRange && signPosition.MapX != 0 && signPosition.MapY != 0;
                    // A pair with either component exactly 0 counts as unset, so it never produces
                    // a hit, even when the tap lands on its mapped spot.
                    bool insideLatLong = Double2.LengthSq(tapPosition, gpsPos) < minimumRange && signPosition.Latitude != 0 && signPosition.Longitude != 0;

                    // A position that passes both checks is still added only once.
                    if (insideXY || insideLatLong)
                    {

                        nearestRegistrations.Add(signPosition);
                    }
                }

            }

            return nearestRegistrations;


        }

        /// <summary>
        /// Builds "Building &lt;name&gt; (&lt;address&gt;)" with the translated word, followed by
        /// the floor name; a missing building or floor gives the translated "Select drawing" prompt
        /// instead.
        /// </summary>
        public static FormattedString GetFormattedBreadcrumbLabel(BuildingInfo building, FloorInfo floor)
        {
            if (building == null || floor == null)
            {
                return GetFormattedBreadcrumbLabel(L.T("Select drawing"));
            }

            string buildingPart = L.T("Building") + " " + building.Name + " (" + building.Address + ")";
            return GetFormattedBreadcrumbLabel(new List<string> { buildingPart, floor.Name }.ToArray());

        }

        private static FormattedString GetFormattedBreadcrumbLabel(params string[] labels)
        {
            var formattedText = new FormattedString();

            var texts = labels.Where(x => x != null).ToList();
            var firstText = true;

            foreach (var text in texts)
            {
                if (!firstText && texts.Count > 1)
                {
                    var separator = new Span
                    {
                        Text = " ► ",
                        FontFamily = "Arial",
                        ForegroundColor = Color.FromHex("#C8C7CC"),

                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    };
                    formattedText.Spans.Add(separator);
                }

                formattedText.Spans.Add(new Span
                {
                    Text = text,
                    ForegroundColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                });

                firstText = false;
            }
            return formattedText;
        }


        #region LocalCache
        /// <summary>
        /// The drawing's cache path is MD5-hashed and sanitized into a single folder name under the
        /// Tiles cache folder, so equal cache paths always resolve to the same folder.
        /// </summary>
        public static string GetLocalDrawingPath(ViewDrawing drawing) {
            var hashedCachePath = DependencyServiceFactory.AppUtils.HashMD5(drawing.Geometry.CachePath);
            return Path.Combine(GetLocalTilePath(), hashedCachePath.SanitizePath());
        }

        /// <summary>
        /// A drawing counts as cached as soon as its folder exists; the folder's contents are not
        /// checked.
        /// </summary>
        public static bool LocalDrawingExists(ViewDrawing drawing) {
            var drawingFolder = GetLocalDrawingPath(drawing);
            return DependencyServiceFactory.FileSystem.DirectoryExists(drawingFolder);
        }

        public static string GetLocalTilePath() => Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "Tiles");

        #endregion


    }

    /// <summary>
    /// WorkOrder keeps the source sign position alongside the fields copied into the callout.
    /// </summary>
    public class FMDrawingCalloutItem : DrawingCalloutItem
    {
        public SignPosition WorkOrder;
        /// <summary>
        /// workOrder must not be null, since its members are read directly.
        /// </summary>
        public FMDrawingCalloutItem(SignPosition workOrder) {
            WorkOrder = workOrder;
            ID = workOrder.MasterID;
            Text = workOrder.Name;
            Detail = workOrder.Detail;
            Icon = GetPhotoForColor(workOrder.Color);
            TypeID = (int) workOrder.ObjectType;
        }

        /// <summary>
        /// Compares against fixed colour values by exact match: two values give grey and two give
        /// red. Any unlisted colour, including 0, yields the green dot.
        /// </summary>
        public static string GetPhotoForColor(uint color) {
            if (color == 4282275943) {return "Dot_Gray.png";}
            if (color == 4286611584) {return "Dot_Gray.png";}
            if (color == 4293407800 || color == 4292556346) {return "Dot_Red.png";}
            if (color == 4294437438) {return "Dot_Yellow.png";}
            if (color == 4287722028) {return "Dot_Brown.png";}
            return "Dot_Green.png";
        }
    }
}
