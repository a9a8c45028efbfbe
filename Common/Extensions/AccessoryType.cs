namespace Common.Extensions
{
    // Checkmark/CheckMark and DisclosureIndicator/Chevron/Arrow are the same, as callers name them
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
