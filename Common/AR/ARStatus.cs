/*
 * Enumeration of three AR status values, numbered 0 to 2 in declared order.
 */
namespace Common.AR
{
    public enum ARStatus
    {
        PermissionMissing,
        InstallDeclined,
        APKNotUpToDate
    }
}
