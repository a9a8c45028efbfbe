namespace Common.Controls
{
    /// <summary>One segment of a <see cref="SegmentedControl"/>, known by its ID.</summary>
    public class SegmentedControlOption
    {
        public SegmentedControlOption(string id)
        {
            ID = id;
        }

        public string ID { get; }

        public string Text { get; set; }

        public string Icon { get; set; }
    }
}
