namespace Common.Interfaces
{
    /// <summary>
    /// A filter the user sets on a list or map page.
    /// </summary>
    public interface IFilter
    {
    }
}
