/*
 * The outcome of the latest version check, starting at NotRun.
 */
namespace Common.Utilities
{
    public enum VersionCheckResult
    {
        NotRun,
        IsCurrentVersion,
        VersionSupportedButUpdateIsAvailable,
        VersionUnsupported
    }
}
