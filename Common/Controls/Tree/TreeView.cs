using System;
using Xamarin.Forms;

namespace Common.Controls.Tree
{
    /// <summary>A list of the visible nodes of a tree (<see cref="Root"/> itself is not shown), updated as nodes expand, collapse or are searched.</summary>
    public class TreeView : ListView
    {
        TreeNode root;

        public TreeView()
        {
            ItemTemplate = new DataTemplate(typeof(TreeViewCell));
        }

        public TreeNode Root
        {
            get => root;
            set
            {
                if (root != null)
                    root.VisibleNodesChanged -= Root_VisibleNodesChanged;
                root = value;
                if (root != null)
                {
                    root.IsExpanded = true;
                    root.VisibleNodesChanged += Root_VisibleNodesChanged;
                }
                ItemsSource = root?.GetVisibleDescendants();
            }
        }

        void Root_VisibleNodesChanged(object sender, EventArgs e)
        {
            ItemsSource = root.GetVisibleDescendants();
        }

        public void ScrollToItem(object item, ScrollToPosition position, bool animated)
        {
            ScrollTo(item, position, animated);
        }
    }
}
