/*
 * Data holder for one callout entry: a numeric ID and type ID, a text, a detail and an icon.
 */
namespace Common.Controls
{
    public class DrawingCalloutItem
    {
        public int ID { get; set; }

        public int TypeID { get; set; }

        public string Text { get; set; }

        public string Detail { get; set; }

        public string Icon { get; set; }
    }
}
