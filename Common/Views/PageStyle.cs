/*
 * How GalleryPage is presented; only Push with BackToRight shows a back button.
 */
namespace Common.Views
{
    public enum PageStyle
    {
        Push,
        CloseToLeft
    }
}
