namespace Common.Controls
{
    /// <summary>An object shown in a drawing's callout: its text, detail and icon, and the object's id and type.</summary>
    public class DrawingCalloutItem
    {
        public int ID { get; set; }

        public int TypeID { get; set; }

        public string Text { get; set; }

        public string Detail { get; set; }

        public string Icon { get; set; }
    }
}
