/*
 * Mutable selection state shared between the drawing, 3D and AR pages: the building, floor and
 * drawing, the 2D map view, the 3D camera and the chosen BIM element. Pages pass the same instance
 * on, so what one page writes, such as peeled elements or the map position, the next page reads.
 * From builds one and fills the master ids from the building and floor.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Models;
using FM.Service;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;

namespace FMApp.DependencyServices
{
    public class BimSelection
    {
        public BuildingInfo BuildingFM { get; set; }
        public BuildingInfo Building => BuildingFM;
        public FloorInfo FloorFM { get; set; }
        public DrawingInfo DrawingInfo { get; set; }
        public ViewDrawing Drawing { get; set; }
        public string DrawingExternalID => Drawing?.ExternalID;
        public List<DrawingHierarchyItem> DrawingHierarchyPath { get; set; }
        public int BuildingMasterID { get; set; }
        public int FloorMasterID { get; set; }

        /// <summary>
        /// Built afresh from the drawing's mapping data on each access; null when there is no
        /// drawing info or no mapping.
        /// </summary>
        public Mapping2D3D Mapping => DrawingInfo?.Mapping == null ? null : new Mapping2D3D(DrawingInfo.Mapping);

        public LocationType LocationType { get; set; }
        public Double2? MapPosition { get; set; }
        public Double2? Center { get; set; }
        public double? ZoomLevel { get; set; }

        public Double3? WorldPosition { get; set; }
        public Double3? CameraDirection { get; set; }
        public Double3? ClickDirection { get; set; }
        public Double3? TargetPosition { get; set; }
        public double? FieldOfViewY { get; set; }
        public bool TwinBIM { get; set; }

        public int ElementID { get; set; }
        public string ElementName { get; set; }
        public string ElementUniqueID { get; set; }
        public string ElementExternalID { get; set; }
        /// <summary>
        /// Ids of elements hidden by peeling, in peel order; null until the first peel, and
        /// duplicates are kept.
        /// </summary>
        public List<int> PeeledColors { get; set; }

        public byte[] CubeViewScreenshotBytes { get; set; }
        public byte[] TileViewScreenshotBytes { get; set; }
        public bool DrawingViewIsHorizontalLayout { get; set; }

        /// <summary>
        /// A missing building or floor gives a master id of 0.
        /// </summary>
        public static BimSelection From(BuildingInfo building, FloorInfo floor, DrawingInfo drawingInfo)
        {
            return new BimSelection
            {
                BuildingFM = building,
                FloorFM = floor,
                DrawingInfo = drawingInfo,
                BuildingMasterID = building?.MasterID ?? 0,
                FloorMasterID = floor?.MasterID ?? 0
            };
        }

        /// <summary>
        /// Ignores ids of 0 or less and creates the list on first use.
        /// </summary>
        public void AddElementToPeeling()
        {
            if (ElementID <= 0)
            {
                return;
            }

            PeeledColors = PeeledColors ?? new List<int>();
            PeeledColors.Add(ElementID);
        }

        public string ToLocationText(string separator)
        {
            // Skips null or empty parts; for example, building A, no floor and element Door with
            // separator " / " give "A / Door".
            return string.Join(separator, new[] { BuildingFM?.Name, FloorFM?.Name, ElementName }.Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
