/*
 * Holds a chosen sorting type and direction, but GetSortOrder ignores both fields and always
 * returns date ordering.
 */
using FM.Common.Models;
using Common.ViewModels;

namespace FMApp.Common.Models
{
    public class SortHelper
    {
        public SortingType SelectedSortingType;

        public SortDirection SortDirection;

        public enum SortingType
        {
            Date = 0,
            ClosestGPS = 1,
            ClosestFloor = 2,
            Estate = 3,
            /// <summary>
            /// Deadline has no explicit value, so it follows Estate and gets 4.
            /// </summary>
            Deadline
        }

        public SortType GetSortOrder()
        {
            return SortType.Date;
        }
    }

}
