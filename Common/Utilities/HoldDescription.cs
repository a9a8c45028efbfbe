/*
 * Two static text slots, readable and writable from anywhere, with no persistence.
 */
namespace Common.Utilities
{
    public static class HoldDescription
    {
        public static string Description { get; set; }

        public static string PlacementDescription { get; set; }
    }
}
