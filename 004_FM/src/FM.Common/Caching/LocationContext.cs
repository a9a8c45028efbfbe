namespace FM.Common.Caching
{
    public enum LocationContext
    {
        FM,
        HelpDesk,
    }
}
