/*
 * Declares a marker interface with no members.
 */
namespace Common.Models
{
    public interface IFMReportGroupItem
    {
    }
}
