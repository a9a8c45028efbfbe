/*
 * Copies any non-generic sequence into a list of objects; a null sequence gives an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Common.Utilities
{
    public static class EnumerableExtensions
    {
        public static List<object> GetList(this IEnumerable items)
        {
            return items?.Cast<object>().ToList() ?? new List<object>();
        }
    }
}
