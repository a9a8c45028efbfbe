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
        Due_this_week,
        Due_today,
        Upcoming
    }
}
