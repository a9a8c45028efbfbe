/*
 * Subclass of FrameButton that adds no members of its own.
 */
namespace Common.Controls
{
    public class DrawingFrameButton : FrameButton
    {
    }
}
