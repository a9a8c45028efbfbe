/*
 * Chooses GalleryPage's close label and whether its back button shows.
 */
namespace Common.Views
{
    public enum CloseStyle
    {
        XToLeft,
        BackToRight
    }
}
