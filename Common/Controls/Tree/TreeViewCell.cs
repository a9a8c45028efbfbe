using Xamarin.Forms;

namespace Common.Controls.Tree
{
    /// <summary>The row of a <see cref="TreeNode"/>: its title, indented by depth; tapping it clicks the node.</summary>
    public class TreeViewCell : TextCell
    {
        public TreeViewCell()
        {
            this.SetBinding(TextProperty, nameof(TreeNode.Title));
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            (BindingContext as TreeNode)?.OnClicked(null);
        }
    }
}
