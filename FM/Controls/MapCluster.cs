/*
 * Builds a cluster hierarchy for map entries: first-level clusters gather entries, and higher
 * clusters gather child clusters. Each addition updates counts and passes the child's bounds and
 * lat/lon extent to UpdateCoords, which rebuilds Bounds from an averaged center and a zoom fitted
 * to the combined extent. First-level clusters, and clusters above only one first-level cluster,
 * never zoom below the clustering level. GetContainedBounds follows single-child chains down to
 * the innermost bounds.
 */
using System;
using System.Collections.Generic;
using Common.Controls;
using RalsaRo.Geometry2D;

namespace FM.Controls
{
    public class MapCluster
    {
        /// <summary>
        /// These sums of child centers are divided by ChildCount, so each child counts equally,
        /// whatever its BuildingCount.
        /// </summary>
        private double LatitudeSum;
        private double LongitudeSum;
        private int ChildCount;
        public int BuildingCount;
        public MapPosition Bounds;
        private List<MapCluster> Children = new List<MapCluster>();
        /// <summary>
        /// The extremes start inverted so the first child's values replace them.
        /// </summary>
        private double MinLon = Double.MaxValue;
        private double MaxLon = Double.MinValue;
        private double MinLat = Double.MaxValue;
        private double MaxLat = Double.MinValue;
        /// <summary>
        /// Only the entry constructor sets this; clusters built from child clusters leave it false.
        /// </summary>
        private bool IsFirstLevelCluster;
        private double ClusteringZoomLevel;
        private bool OnlyContainsOneFirstLevelCluster;

        public MapCluster(MapEntry mapEntry, double clusteringZoomLevel)
        {
            IsFirstLevelCluster = true;
            ClusteringZoomLevel = clusteringZoomLevel;
            // This must come after both assignments above, because UpdateCoords reads them when it
            // clamps the zoom.
            AddMapEntry(mapEntry);
        }

        public void AddMapEntry(MapEntry mapEntry)
        {
            ChildCount++;
            BuildingCount++;
            UpdateCoords(mapEntry.Bounds, mapEntry.MinLat, mapEntry.MaxLat, mapEntry.MinLon, mapEntry.MaxLon);
        }

        public MapCluster(MapCluster childCluster, double clusteringZoomLevel)
        {
            ClusteringZoomLevel = clusteringZoomLevel;
            AddChildCluster(childCluster);
        }

        public void AddChildCluster(MapCluster childCluster)
        {
            Children.Add(childCluster);

            // ChildCount counts direct children, while BuildingCount adds their totals: children
            // holding 3 and 2 buildings give 2 and 5.
            ChildCount++;
            BuildingCount += childCluster.BuildingCount;
            var childBounds = childCluster.Bounds;
            UpdateCoords(childBounds, childCluster.MinLat, childCluster.MaxLat, childCluster.MinLon, childCluster.MaxLon);
        }

        private void UpdateCoords(MapPosition childBounds, double childMinLat, double childMaxLat, double childMinLon,
            double childMaxLon)
        {
            LatitudeSum += childBounds.Center.X;
            LongitudeSum += childBounds.Center.Y;
            var averageCenter = new Double2 { X = LatitudeSum / ChildCount, Y = LongitudeSum / ChildCount };
            
            MinLat = Math.Min(MinLat, childMinLat);
            MaxLat = Math.Max(MaxLat, childMaxLat);
            MinLon = Math.Min(MinLon, childMinLon);
            MaxLon = Math.Max(MaxLon, childMaxLon);

            Bounds = new MapPosition(averageCenter, MapPosition.ZoomFromLatLongSpan(MinLat, MaxLat, MinLon, MaxLon) - 0.3f);

            // This recounts the whole subtree on every addition. A new parent wrapping one
            // first-level cluster gets 1 and therefore the same zoom clamp.
            OnlyContainsOneFirstLevelCluster = GetFirstLevelClusterCount(this) == 1;

            if (IsFirstLevelCluster || OnlyContainsOneFirstLevelCluster)
            {
                // The zoom is only raised, never lowered: a computed 12 with a clustering level of
                // 15 becomes 15.
                Bounds.ZoomLevel = Math.Max(ClusteringZoomLevel, Bounds.ZoomLevel);
            }
        }

        private int GetFirstLevelClusterCount(MapCluster mapCluster)
        {
            int count = 0;

            foreach (var child in mapCluster.Children)
            {
                if (child.IsFirstLevelCluster)
                {
                    count++;
                }
                else
                {
                    // Intermediate children add their first-level descendants through recursion.
                    count += GetFirstLevelClusterCount(child);
                }
            }

            return count;
        }

        public MapPosition GetContainedBounds()
        {
            // Handle case where the cluster only contains one child cluster, in this case we want to use the
            // contained bounds of that child
            if (Children.Count == 1)
            {
                return Children[0].GetContainedBounds();
            }

            return Bounds;
        }
    }
}
