namespace Common.AR
{
    /// <summary>How far the screen is turned from the device's natural orientation.</summary>
    public enum UIRotation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }
}
