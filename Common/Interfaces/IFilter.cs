/*
 * Declares a marker interface with no members for filter types.
 */
namespace Common.Interfaces
{
    public interface IFilter
    {
    }
}
