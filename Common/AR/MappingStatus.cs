namespace Common.AR
{
    /// <summary>Whether the <see cref="MappingUpdater"/> is working on data the AR session handed it.</summary>
    public enum MappingStatus
    {
        Idle,
        Mapping
    }
}
