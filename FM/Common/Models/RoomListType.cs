/*
 * None aliases Unknown (0), which is also the default value.
 */
namespace FM.Common.Models
{
    public enum RoomListType
    {
        Unknown = 0,
        Drawing = 1,
        List = 2,
        None = Unknown
    }
}
