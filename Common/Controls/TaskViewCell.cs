using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>The row of a task or queued item: its text and detail.</summary>
    public class TaskViewCell : TextCell
    {
    }
}
