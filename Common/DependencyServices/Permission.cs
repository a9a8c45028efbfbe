/*
 * Names the permissions the platform permission service can check or request.
 */
namespace Common.DependencyServices
{
    public enum Permission
    {
        Camera,
        Location,
        Storage,
        Write,
        Network,
        Notification
    }
}
