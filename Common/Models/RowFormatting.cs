namespace Common.Models
{
    /// <summary>
    /// How a report entry lays out its header and lines.
    /// </summary>
    public enum RowFormatting
    {
        Default,
        Top
    }
}
