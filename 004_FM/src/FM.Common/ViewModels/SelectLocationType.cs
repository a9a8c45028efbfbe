namespace FM.Common.ViewModels
{
    public enum SelectLocationType
    {
        OnlyBuilding,
        LotAndGPS,
        GPS,
        BuildingLotAndGps
    }
}
