namespace Common.Utilities
{
    /// <summary>
    /// How a photo or the screen is held.
    /// </summary>
    public enum Orientation
    {
        Portrait,
        Landscape
    }
}
