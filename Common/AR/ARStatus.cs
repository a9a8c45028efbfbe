namespace Common.AR
{
    /// <summary>Why augmented reality can't start.</summary>
    public enum ARStatus
    {
        PermissionMissing,
        InstallDeclined,
        APKNotUpToDate
    }
}
