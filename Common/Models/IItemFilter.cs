using Common.ViewModels;

namespace Common.Models
{
    /// <summary>
    /// Filters and sorts items of one type, reports whether filtering is active (with an
    /// excludeFolder switch) and copies itself.
    /// </summary>
    public interface IItemFilter<T>
    {
        bool IncludeItem(T item);

        SortType GetSortOrder();

        bool IsFiltering(bool excludeFolder = false);

        IItemFilter<T> Clone();
    }
}
