/*
 * File kinds recognised by extension; JPEG is an alias with the same value as Jpeg.
 */
namespace Common.Utilities
{
    public enum FileType
    {
        Unknown,
        Jpeg,
        JPEG = Jpeg,
        Png,
        Gif,
        PDF,
        HTML,
        Text
    }
}
