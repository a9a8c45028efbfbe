/*
 * Models one node of an expandable, searchable tree and works out which nodes a list should show.
 * AddChild links nodes by setting Parent, so depth and indentation follow from the chain of
 * parents. Expanding, searching and clicking raise events that climb from the node toward the
 * root, where a list can listen for VisibleNodesChanged and rebuild from GetVisibleDescendants. A
 * search sets the private isIncluded flag on each node, and only included children are listed or
 * make a node expandable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Common.Controls.Tree
{
    public class TreeNode : INotifyPropertyChanged
    {
        bool isExpanded;
        bool isIncluded = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<TreeNode> DescendantClicked;

        public event EventHandler UserExpansionChanged;

        public event EventHandler ResetExpandedStatus;

        internal event EventHandler VisibleNodesChanged;

        public int ID { get; set; }

        public string Title { get; set; }

        public bool IsSelectable { get; set; } = true;

        public bool AutoExpandSingleChild { get; set; }

        public TreeNode Parent { get; private set; }

        public List<TreeNode> Children { get; } = new List<TreeNode>();

        /// <summary>
        /// The parentless node is -1, so its children have depth 0; a grandchild of the root has
        /// depth 1 and IndentWidth 20.
        /// </summary>
        public int Depth => Parent == null ? -1 : Parent.Depth + 1;

        public double IndentWidth => Math.Max(Depth, 0) * 20;

        public string CurrentSearchString { get; private set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Returning on an unchanged value keeps change events from firing when nothing
                // moved.
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged();
                RaiseVisibleNodesChanged();
            }
        }

        public bool DescendantIncluded => Children.Any(x => x.isIncluded);

        public bool IsExpandable => DescendantIncluded;

        public void AddChild(TreeNode child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public void OnExpand()
        {
            IsExpanded = !IsExpanded;
            // With AutoExpandSingleChild set, opening a node that has exactly one included child
            // opens that child too; the child's own flag is not consulted, so only one extra level
            // opens.
            if (IsExpanded && AutoExpandSingleChild && Children.Count(x => x.isIncluded) == 1)
                Children.First(x => x.isIncluded).IsExpanded = true;
            for (var node = this; node != null; node = node.Parent)
                node.UserExpansionChanged?.Invoke(node, EventArgs.Empty);
        }

        public void OnClicked(object parameter = null)
        {
            // A node that can't be selected toggles its expansion when it has an included child,
            // and otherwise does nothing.
            if (!IsSelectable)
            {
                if (IsExpandable)
                    OnExpand();
                return;
            }
            // Only ancestors are told, starting with the parent, and each receives the clicked
            // node as the event argument.
            for (var node = Parent; node != null; node = node.Parent)
                node.DescendantClicked?.Invoke(node, this);
        }

        public void PerformSearch(string searchString)
        {
            // A null separator splits on whitespace, so "  Pump   Room " gives "pump" and "room";
            // a null or blank string gives no words and resets the search.
            var words = (searchString ?? "").ToLower().Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                // Every node from this one down is shown again; expansion flags stay as they are,
                // for ResetExpandedStatus handlers to restore.
                foreach (var node in SelfAndDescendants())
                {
                    node.isIncluded = true;
                    node.CurrentSearchString = null;
                }
                ResetExpandedStatus?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Include(words, searchString);
            }
            // Include writes fields without raising events, so this single notification covers the
            // whole search.
            RaiseVisibleNodesChanged();
        }

        bool Include(string[] words, string searchString)
        {
            CurrentSearchString = searchString;
            var title = (Title ?? "").ToLower();
            var childIncluded = false;
            foreach (var child in Children)
                childIncluded |= child.Include(words, searchString);
            // Children are searched first, and any included child opens this node so deep matches
            // become visible.
            if (childIncluded)
                isExpanded = true;
            // A title matches only if it contains every word, ignoring case, so "pump room"
            // matches "Room 3 Pump" but not "Pump".
            bool matches = words.All(title.Contains);
            isIncluded = childIncluded || matches;
            // A match brings back the node's whole subtree, overriding the exclusions its children
            // just set.
            if (matches)
                foreach (var node in SelfAndDescendants())
                    node.isIncluded = true;
            return isIncluded;
        }

        /// <summary>
        /// Builds a depth-first list of included children, each followed by its own visible
        /// descendants; the node itself is never listed, and a collapsed node gives an empty list.
        /// </summary>
        public List<TreeNode> GetVisibleDescendants()
        {
            var result = new List<TreeNode>();
            if (IsExpanded)
                foreach (var child in Children.Where(x => x.isIncluded))
                {
                    result.Add(child);
                    result.AddRange(child.GetVisibleDescendants());
                }
            return result;
        }

        IEnumerable<TreeNode> SelfAndDescendants() => new[] { this }.Concat(Children.SelectMany(x => x.SelfAndDescendants()));

        void RaiseVisibleNodesChanged()
        {
            // Walking up to the root means a handler on the root hears changes from any node below
            // it.
            for (var node = this; node != null; node = node.Parent)
                node.VisibleNodesChanged?.Invoke(node, EventArgs.Empty);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
