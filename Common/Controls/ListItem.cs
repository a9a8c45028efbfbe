namespace Common.Controls
{
    /// <summary>An item of a <see cref="Views.SelectItemPage"/>: its name, detail, and the object it stands for (<see cref="Data"/> or <see cref="ID"/>).</summary>
    public class ListItem
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        public object Data { get; set; }

        public bool Checked { get; set; }
    }
}
