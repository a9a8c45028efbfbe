namespace Common.Views
{
    /// <summary>How a <see cref="GalleryPage"/> is shown: pushed on the navigation stack, or over it with a close button on the left.</summary>
    public enum PageStyle
    {
        Push,
        CloseToLeft
    }
}
