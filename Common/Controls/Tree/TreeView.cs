/*
 * Shows a TreeNode hierarchy as a flat list, rebuilding the items from the root's visible
 * descendants whenever any node below it reports a visibility change.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls.Tree
{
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
                // The handler moves to the new root, so events from a replaced tree no longer
                // reset the items.
                if (root != null)
                    root.VisibleNodesChanged -= Root_VisibleNodesChanged;
                root = value;
                if (root != null)
                {
                    // The root is never a row, so it is forced open to show its children as the
                    // top level.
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
