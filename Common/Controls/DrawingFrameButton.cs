namespace Common.Controls
{
    /// <summary>A <see cref="FrameButton"/> on the drawing (3D, filter, augmented reality, cut).</summary>
    public class DrawingFrameButton : FrameButton
    {
    }
}
