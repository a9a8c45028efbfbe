namespace FM.PreventiveMaintenance.Utilities
{
    public enum WorkOrderDueFilterEnum
    {
        None,
        Overdue,
        Today,
        Tomorrow,
        ThisWeek,
        ThisMonth
    }
}
