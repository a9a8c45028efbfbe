/*
 * Declares a text cell subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class TaskViewCell : TextCell
    {
    }
}
