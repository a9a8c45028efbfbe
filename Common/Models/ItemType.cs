/*
 * Lists item kinds; ASSET is its only value.
 */
namespace Common.Models
{
    public enum ItemType
    {
        ASSET
    }
}
