namespace FMApp.Views
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }
}
