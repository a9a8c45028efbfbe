/*
 * Location selection kinds numbered 0 to 12; the default is OnlyBuilding, and no member stands for
 * none.
 */
namespace FM.Common.ViewModels
{
    public enum SelectLocationType
    {
        OnlyBuilding,
        LotAndGPS,
        GPS,
        BuildingLotAndGps,
        AutoNearest,
        Building,
        Lot,
        MapLot,
        OnSite,
        SelectBuildingForAsset,
        Site,
        SubArea,
        Location
    }
}
