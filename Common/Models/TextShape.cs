/*
 * Shape that holds a text at a center point; it is valid only when the text is non-empty.
 */
using Common.Controls;
using Xamarin.Forms;

namespace Common.Models
{
    public class TextShape : BaseShape
    {
        public Point Center { get; set; }

        public string Text { get; set; }

        public override EditMode ShapeType => EditMode.Text;

        public override bool IsValid => !string.IsNullOrEmpty(Text);
    }
}
