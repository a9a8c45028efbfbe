/*
 * Decides whether a work-order FilterItem passes the user's filter. Each criterion (building,
 * room, status, section, priority, due date, discipline) passes by default and only narrows the
 * list once it is set. The item must also match the search words. The constructor uses the Danish
 * culture's calendar and week rules and records the current week and month once, so the week and
 * month due filters compare against the day the filter was created. Clone copies the criteria into
 * a new filter with its own lists. IsFiltering tells callers whether any criterion is active.
 */
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using FM.Common.Models;
using FM.Service;
using FM.PreventiveMaintenance.Utilities;
using Common.ViewModels;
using Common.Utilities;

namespace FMApp.Common.Models
{
    public class Filter : IItemFilter<FilterItem>
    {
        /// <summary>
        /// Week number of today under the Danish week rules, computed once in the constructor and
        /// compared against item dates for the ThisWeek filter.
        /// </summary>
        public int CurrentWeek;
        public int CurrentMonth;
        public DayOfWeek MyFirstDOW;
        public System.Globalization.CalendarWeekRule MyCWR;
        public System.Globalization.Calendar MyCal;

        public string SearchText
        {
            get;
            set;
        } = null;

        public FM.Common.Caching.Building Building
        {
            get;
            set;
        } = null;

        public RoomMobile Room
        {
            get;
            set;
        } = null;

        public List<WorkOrderPriority> WorkOrderPriority
        {
            get;
            set;
        } = new List<WorkOrderPriority>();

        public List<WorkOrderStatusEnum> WorkOrderStatus
        {
            get;
            set;
        } = new List<WorkOrderStatusEnum>();

        public WorkOrderDueFilterEnum WorkOrderDueFilter
        {
            get;
            set;
        } = WorkOrderDueFilterEnum.All;

        public List<Section> Sections
        {
            get;
            set;
        } = new List<Section>();

        public List<int> Disciplines
        {
            get;
            set;
        } = new List<int>();

        public Filter()
        {
            // Week numbering depends on both the week rule and the first day of the week, so both
            // are taken from the same culture and reused for every GetWeekOfYear call.
            System.Globalization.CultureInfo myCI = new System.Globalization.CultureInfo("da-dk");
            MyCal = myCI.Calendar;
            MyCWR = myCI.DateTimeFormat.CalendarWeekRule;
            MyFirstDOW = myCI.DateTimeFormat.FirstDayOfWeek;
            CurrentWeek = MyCal.GetWeekOfYear(DateTime.Today.Date, MyCWR, MyFirstDOW);
            CurrentMonth = DateTime.Today.Month;
        }

        /// <summary>
        /// The lists are copied, so editing the clone's selections leaves this filter unchanged,
        /// while Building and Room stay shared references. The clone's CurrentWeek and CurrentMonth
        /// come from its own constructor, based on the day Clone runs.
        /// </summary>
        public IItemFilter<FilterItem> Clone()
        {
            return new Filter
            {
                SearchText = SearchText,
                Building = Building,
                Room = Room,
                WorkOrderPriority = new List<WorkOrderPriority>(WorkOrderPriority),
                WorkOrderStatus = new List<WorkOrderStatusEnum>(WorkOrderStatus),
                WorkOrderDueFilter = WorkOrderDueFilter,
                Sections = new List<Section>(Sections),
                Disciplines = new List<int>(Disciplines)
            };
        }

        public bool IncludeItem(FilterItem item)
        {
            var include_building = true;
            // The building only restricts results when it has a Name; matching uses MasterID
            // against the item's related building IDs, and an item with no such list is excluded.
            if (this.Building != null && this.Building.Name != null)
                include_building = (item.RelatedBuildingMasterIDs != null && item.RelatedBuildingMasterIDs.Contains(this.Building.MasterID));

            var include_room = true;
            if (this.Room != null && this.Room.RoomNumber != null && this.Room.FloorText != null)
            {
                // Parentheses are removed from the placement text before matching, e.g. "Floor 2
                // (Room 12)" becomes "Floor 2 Room 12". That text must contain both the room's
                // Name and its FloorText; a null or empty placement excludes the item.
                var location = item.PlacementPrecision;
                location = location?.Replace("(",string.Empty);
                location = location?.Replace(")",string.Empty);
                include_room = (location != null && location != "" && location.Contains(this.Room.Name) && location.Contains(this.Room.FloorText));
            }
            var include_workorderStatus = true;
            if (this.WorkOrderStatus.Any())
                include_workorderStatus = this.WorkOrderStatus.Contains((WorkOrderStatusEnum)item.StatusInt);

            var include_sections = true;
            if (Sections.Any())
                include_sections = Sections.Any(x => x.MasterID == item.SectionMasterID);
 
            var include_priority = true;
            if (this.WorkOrderPriority.Any())
                include_priority = this.WorkOrderPriority.Any(x => x.MasterID == item.PriorityMasterID);

            var include_due = true;
            // Once a due filter other than All is chosen, the item is excluded unless the branch
            // for that choice matches. Overdue means strictly before today, and Tomorrow means
            // exactly today plus one day, comparing dates only.
            if (this.WorkOrderDueFilter != WorkOrderDueFilterEnum.All)
            {
                include_due = false;

                // ThisMonth and ThisWeek also require the same calendar year as today. Near New
                // Year a week number can span two calendar years, and a date in the current week
                // but in the other year is not matched.
                if (item.SortDate.Date < DateTime.Today.Date && WorkOrderDueFilter == WorkOrderDueFilterEnum.Overdue)
                    include_due = true;

                else if (item.SortDate.Date == DateTime.Today.Date && WorkOrderDueFilter == WorkOrderDueFilterEnum.Today)
                    include_due = true;

                else if (item.SortDate.Date == DateTime.Today.AddDays(1).Date && WorkOrderDueFilter == WorkOrderDueFilterEnum.Tomorrow)
                    include_due = true;

                else if ((item.SortDate.Month - CurrentMonth == 0) && item.SortDate.Year == DateTime.Today.Year && WorkOrderDueFilter == WorkOrderDueFilterEnum.ThisMonth)
                    include_due = true;
                else if ((MyCal.GetWeekOfYear(item.SortDate.Date, MyCWR, MyFirstDOW) - CurrentWeek == 0) && item.SortDate.Year == DateTime.Today.Year && WorkOrderDueFilter == WorkOrderDueFilterEnum.ThisWeek)
                    include_due = true;
            }

            var include_discipline = true;
            if (Disciplines.Any())
                include_discipline = item.DisciplineMasterIDs != null && item.DisciplineMasterIDs.Intersect(Disciplines).Any();

            // The search-word match and every criterion flag must all hold for the item to be
            // included.
            return CalbedexUtil.ContainsWords(SearchText,
                item.Title,
                item.Status,
                item.ResponsibleUser,
                item.ResponsibleCompany,
                item.Placement,
                item.PlacementPrecision,
                item.HelpDeskDescription,
                item.HelpDeskReporter) && include_building && include_workorderStatus && include_priority && include_due && include_room && include_discipline && include_sections;
        }

        /// <summary>
        /// True as soon as any criterion differs from its default. The excludeFolder argument does
        /// not change the result.
        /// </summary>
        public bool IsFiltering(bool excludeFolder = false)
        {
            return !string.IsNullOrEmpty(SearchText) ||
                WorkOrderPriority.Any() ||
                WorkOrderStatus.Any() ||
                WorkOrderDueFilter != WorkOrderDueFilterEnum.All ||
                Building != null ||
                Disciplines.Any()   ||
                Sections.Any();
        }

        /// <summary>
        /// Ordering is fixed to date regardless of the filter's state.
        /// </summary>
        public SortType GetSortOrder()
        {
            return SortType.Date;
        }
    }
}
