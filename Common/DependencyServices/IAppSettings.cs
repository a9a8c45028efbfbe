namespace Common.DependencyServices
{
    /// <summary>
    /// The app's entries in the platform's settings.
    /// </summary>
    public interface IAppSettings
    {
        bool GetBool(string key, bool defaultValue);

        void SetBool(string key, bool value);
    }
}
