namespace FM.Common.ViewModels
{
    public enum Mode
    {
        ViewRegistrations,
        ViewLocation,
        SelectLocation,
        FreeBim,
        ScreenCapture
    }
}
