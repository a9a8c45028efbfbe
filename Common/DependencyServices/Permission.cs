namespace Common.DependencyServices
{
    public enum Permission
    {
        Camera,
        Location,
        Storage,
        Network,
        Notification
    }
}
