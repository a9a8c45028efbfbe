/*
 * One choice in a SegmentedControl: an ID fixed by the constructor, plus optional text and icon.
 */
namespace Common.Controls
{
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
