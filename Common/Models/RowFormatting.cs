/*
 * Two row formatting choices; Default is zero, so an unset value means Default.
 */
namespace Common.Models
{
    public enum RowFormatting
    {
        Default,
        Top
    }
}
