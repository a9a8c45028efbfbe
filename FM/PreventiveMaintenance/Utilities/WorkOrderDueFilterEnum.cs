/*
 * Due filters numbered 0 to 8 implicitly; Due_this_week and Due_today alias ThisWeek (4) and Today
 * (2).
 */
namespace FM.PreventiveMaintenance.Utilities
{
    public enum WorkOrderDueFilterEnum
    {
        None,
        Overdue,
        Today,
        Tomorrow,
        ThisWeek,
        ThisMonth,
        All,
        Due_long_term,
        Upcoming,
        Due_this_week = ThisWeek,
        Due_today = Today
    }
}
