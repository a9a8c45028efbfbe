/*
 * Filter kinds numbered 0 to 11 in declaration order, so reordering the members changes their
 * numeric values.
 */
namespace FM.Common.Caching
{
    public enum FilterType
    {
        ListPageFilter,
        DrawingPageFilter,
        LocationPageFilter,
        AllObjects,
        BuildingProgress,
        ComponentsOutdoorArea,
        Default,
        PlacementPage,
        Schedule,
        View,
        WorkOrderItems,
        WorkOrders,
    }
}
