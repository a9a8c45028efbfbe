/*
 * Screen orientations, where Initial is an alias for Unknown, both 0.
 */
namespace FMApp.Views
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Initial = Unknown,
        Portrait = 1,
        Landscape = 2
    }
}
