/*
 * Location contexts; None is 7, so the default value is FM.
 */
namespace FM.Common.Caching
{
    public enum LocationContext
    {
        FM,
        HelpDesk,
        Asset,
        COBie,
        Dalux,
        PM,
        Working,
        None,
    }
}
