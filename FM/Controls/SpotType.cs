/*
 * Two spot kinds; Location is 0 and therefore the default.
 */
namespace FM.Controls
{
    public enum SpotType
    {
        Location,
        Camera
    }
}
