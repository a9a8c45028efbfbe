namespace Common.Utilities
{
    /// <summary>
    /// The texts typed into a report while the user is away picking something for it.
    /// </summary>
    public static class HoldDescription
    {
        public static string Description { get; set; }

        public static string PlacementDescription { get; set; }
    }
}
