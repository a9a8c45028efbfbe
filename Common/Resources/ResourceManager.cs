namespace Common.Resources
{
    public static class ResourceManager
    {
        /// <summary>
        /// The marks a map can show at a spot, named as their images.
        /// </summary>
        public enum Type
        {
            Red,
            CrossBlue,
            pin_structural,
            DIRECTION_ARROW,
            SpotPlusForeground,
            CalbedexFmDefect
        }
    }
}
