/*
 * Broad groups that FileUtilities maps file types onto, for example to pick an icon.
 */
namespace Common.Utilities
{
    public enum FileClass
    {
        Other,
        Image,
        PDF,
        HTML,
        Text
    }
}
