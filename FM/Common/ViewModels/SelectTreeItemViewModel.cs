/*
 * Holds the root TreeNode of a selectable tree and a flag for whether an item is selected. Both
 * properties raise change notifications only when the value actually differs.
 */
using Common.Controls.Tree;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class SelectTreeItemViewModel : ViewModelBase
    {
        private TreeNode _Tree;

        public TreeNode Tree
        {
            get => _Tree;
            set
            {
                if (Equals(_Tree, value))
                {
                    return;
                }
                _Tree = value;
                OnPropertyChanged(nameof(Tree));
            }
        }

        #region Search

        bool _isItemSelected;

        public bool IsItemSelected
        {
            get => _isItemSelected;
            set
            {
                if(_isItemSelected == value)
                {
                    return;
                }
                _isItemSelected = value;
                OnPropertyChanged("IsItemSelected");
            }
        }
        #endregion

        public SelectTreeItemViewModel(TreeNode root)
        {
            Tree = root;

        }

        public SelectTreeItemViewModel()
        {
        }

        /// <summary>
        /// Requires Tree to be set; the parameterless constructor leaves it null, so Tree must be
        /// assigned before this is called.
        /// </summary>
        public override void DisposeViewModel()
        {
            Tree.PerformSearch("");
        }
    }
}
