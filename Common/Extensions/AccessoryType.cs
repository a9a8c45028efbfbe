namespace Common.Extensions
{
    /// <summary>
    /// What a cell shows at its right end; Checkmark/CheckMark and DisclosureIndicator/Chevron/Arrow are the same, as
    /// callers name them.
    /// </summary>
    public enum AccessoryType
    {
        None,
        Empty = None,
        Checkmark,
        CheckMark = Checkmark,
        DisclosureIndicator,
        Chevron = DisclosureIndicator,
        Arrow = DisclosureIndicator,
        DetailButton
    }
}
