/*
 * Holds one static, settable flag that is shared across the app.
 */
namespace Common.Utilities
{
    public static class PhotoUtil
    {
        public static bool AutoSaveToAlbumEnabled { get; set; }
    }
}
