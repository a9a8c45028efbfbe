using Xamarin.Forms;

namespace Common.Controls.Tree
{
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
