namespace FM.Common.Caching
{
    public enum FilterType
    {
        ListPageFilter,
        DrawingPageFilter,
        LocationPageFilter,
    }
}
