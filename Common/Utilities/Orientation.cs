/*
 * Two values that tell portrait layout from landscape layout.
 */
namespace Common.Utilities
{
    public enum Orientation
    {
        Portrait,
        Landscape
    }
}
