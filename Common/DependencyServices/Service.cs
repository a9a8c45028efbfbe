/*
 * Names the device services whose enabled state can be checked.
 */
namespace Common.DependencyServices
{
    public enum Service
    {
        Location
    }
}
