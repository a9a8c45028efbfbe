/*
 * Builds the tree for picking a drawing. Each hierarchy item becomes a node under a new root,
 * recursively, and only drawings and level cuts can be picked. The node whose drawing ID matches
 * the current one starts selected, and all its ancestors are expanded so it is visible when the
 * tree opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using FM.Common.Models;
using FM.Common.Views;
using FM.Service;

namespace FM.Common.ViewModels
{
    public class DrawingSelectionTreeViewModel : global::Common.ViewModels.ViewModelBase
    {
        public DrawingSelectionTreeViewModel(List<HierarchicalDrawingItem> items, int drawingMasterID, BuildingInfo building, Func<HierarchicalDrawingItem, int> itemToCount)
        {
            Building = building;
            PageTitle = L.T("Select drawing");
            DrawingDrawingTreeRoot = new DrawingTreeNode();
            foreach (var item in items)
            {
                DrawingDrawingTreeRoot.AddChild(CreateNode(item, drawingMasterID, itemToCount));
            }

            // Descendants yields a node and then its subtree depth-first, so if several items
            // share drawingMasterID, the first in that order is the one expanded to.
            var selected = DrawingDrawingTreeRoot.Children.SelectMany(Descendants).FirstOrDefault(x => x.IsSelected);
            // Starting at the parent leaves the selected node itself collapsed; if nothing
            // matched, selected is null and the loop never runs.
            for (var node = selected?.Parent; node != null; node = node.Parent)
            {
                node.IsExpanded = true;
            }

            NoData = !items.Any();
            NoDataText = L.T("No drawings");
            SetStatusChanged();
        }

        public BuildingInfo Building { get; }

        public DrawingTreeNode DrawingDrawingTreeRoot { get; }

        public bool ShowData => !ShowNoData;

        static DrawingTreeNode CreateNode(HierarchicalDrawingItem item, int drawingMasterID, Func<HierarchicalDrawingItem, int> itemToCount)
        {
            var selectable = item.Type == DrawingHierarchyType.Drawing || item.Type == DrawingHierarchyType.LevelCut;
            // Detail shows itemToCount's number when one is given; otherwise it shows the label
            // only if it differs from the header. For example, header "Level 2" with label "Level
            // 2" gives no detail.
            var node = new DrawingTreeNode
            {
                Title = item.Header,
                Detail = itemToCount != null ? itemToCount(item).ToString() : item.Label != item.Header ? item.Label : null,
                DataObject = item,
                IsSelectable = selectable,
                IsSelected = selectable && item.DrawingID == drawingMasterID
            };
            // A null Children list is treated as a leaf.
            foreach (var child in item.Children ?? new List<HierarchicalDrawingItem>())
            {
                node.AddChild(CreateNode(child, drawingMasterID, itemToCount));
            }
            return node;
        }

        static IEnumerable<DrawingTreeNode> Descendants(global::Common.Controls.Tree.TreeNode node)
        {
            return new[] { (DrawingTreeNode)node }.Concat(node.Children.SelectMany(Descendants));
        }
    }
}
