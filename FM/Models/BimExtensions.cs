/*
 * Treats a level as placed when its elevation is a number.
 */
namespace FM.Models
{
    using BIMProxy;

    public static class BIMExtensions
    {
        public static bool IsPlaced(this ViewLevel level)
        {
            return !double.IsNaN(level.Elevation.Value);
        }
    }
}
