namespace Common.Views
{
    /// <summary>The button closing a <see cref="GalleryPage"/>: a cross on the left or a back button.</summary>
    public enum CloseStyle
    {
        XToLeft,
        BackToRight
    }
}
