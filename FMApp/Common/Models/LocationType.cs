/*
 * Kinds of location a selection can carry, from none to server defined.
 */
namespace Common.Models
{
    public enum LocationType
    {
        None,
        Position,
        Element,
        FromBIM,
        ServerDefined
    }
}
