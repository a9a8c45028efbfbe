/*
 * Five drawing modes for the editable image; EditableImage starts in Redact.
 */
namespace Common.Controls
{
    public enum EditMode
    {
        Redact,
        Rectangle,
        Ellipse,
        FreeForm,
        Text
    }
}
