namespace Common.Controls
{
    /// <summary>What a touch on an <see cref="EditableImage"/> draws.</summary>
    public enum EditMode
    {
        Redact,
        Rectangle,
        Ellipse,
        FreeForm,
        Text
    }
}
