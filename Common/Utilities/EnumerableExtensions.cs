using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>The items of an untyped sequence (e.g. a list's ItemsSource); empty for null.</summary>
        public static List<object> GetList(this IEnumerable items)
        {
            return items?.Cast<object>().ToList() ?? new List<object>();
        }
    }
}
