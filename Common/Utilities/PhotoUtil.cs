namespace Common.Utilities
{
    public static class PhotoUtil
    {
        /// <summary>Whether photos taken with the app's camera are also saved to the device's album.</summary>
        public static bool AutoSaveToAlbumEnabled { get; set; }
    }
}
