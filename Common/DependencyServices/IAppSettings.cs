/*
 * Reads and writes boolean settings by key, with a caller-supplied default.
 */
namespace Common.DependencyServices
{
    public interface IAppSettings
    {
        bool GetBool(string key, bool defaultValue);

        void SetBool(string key, bool value);
    }
}
