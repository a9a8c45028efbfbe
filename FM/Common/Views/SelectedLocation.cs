/*
 * Plain holder for a chosen building, a lot and an optional 2D position; it has no logic of its
 * own.
 */
using FM.Common.Caching;
using RalsaRo.Geometry2D;

namespace FM.Common.Views
{
    public class SelectedLocation
    {
        public Building SelectedBuilding { get; set; }
        public Lot SelectedLot { get; set; }
        public Double2? SelectedPosition { get; set; }
    }
}
