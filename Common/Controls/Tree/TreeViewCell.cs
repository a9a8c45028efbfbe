/*
 * Cell type for tree rows; it adds nothing to ViewCell.
 */
using Xamarin.Forms;

namespace Common.Controls.Tree
{
    public class TreeViewCell : ViewCell
    {
    }
}
