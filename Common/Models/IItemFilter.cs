using Common.ViewModels;

namespace Common.Models
{
    /// <summary>
    /// A filter of the items of a list, with the order it wants them in.
    /// </summary>
    public interface IItemFilter<T>
    {
        bool IncludeItem(T item);

        SortType GetSortOrder();

        bool IsFiltering(bool excludeFolder = false);

        IItemFilter<T> Clone();
    }
}
