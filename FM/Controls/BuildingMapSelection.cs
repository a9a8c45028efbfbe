/*
 * Pairs a selected map entry with an optional map position.
 */
using RalsaRo.Geometry2D;

namespace FM.Controls
{
    public class BuildingMapSelection
    {
        public MapEntry Entry;
        public Double2? MapPosition;
    }
}
