/*
 * Holds the data for one list row: an ID, name, detail text, an arbitrary payload in Data and a
 * checked flag.
 */
namespace Common.Controls
{
    public class ListItem
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        public object Data { get; set; }

        public bool Checked { get; set; }
    }
}
