/*
 * Two directions, with extra names that share the Asc and Desc values.
 */
namespace Common.ViewModels
{
    public enum SortDirection
    {
        Asc,
        Desc,
        Ascending = Asc,
        Acsending = Asc,
        Descending = Desc,
        Decsending = Desc
    }
}
