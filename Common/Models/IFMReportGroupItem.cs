namespace Common.Models
{
    /// <summary>
    /// A group of a report: a block of lines, an entry, a location or a placement.
    /// </summary>
    public interface IFMReportGroupItem
    {
    }
}
