/*
 * View-model modes with implicit values 0 to 13; None is 9, so default(Mode) is ViewRegistrations.
 */
namespace FM.Common.ViewModels
{
    public enum Mode
    {
        ViewRegistrations,
        ViewLocation,
        SelectLocation,
        FreeBim,
        ScreenCapture,
        AssetRegistration,
        DRAWING,
        Markup,
        NewCase,
        None,
        Placement,
        Position3DAssignment,
        TEMPLATE,
        Tasks
    }
}
