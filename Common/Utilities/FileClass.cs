namespace Common.Utilities
{
    /// <summary>
    /// The general kind of a file, which decides how it is shown.
    /// </summary>
    public enum FileClass
    {
        Other,
        Image,
        PDF,
        HTML,
        Text
    }
}
