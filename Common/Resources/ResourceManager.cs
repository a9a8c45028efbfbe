/*
 * Declares the nested Type enum of six resource kinds, numbered from zero in the order written.
 */
namespace Common.Resources
{
    public static class ResourceManager
    {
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
