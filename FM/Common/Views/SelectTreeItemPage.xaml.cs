/*
 * A page for picking one node from a tree, with search filtering and an optional Clear toolbar
 * button. The constructor builds a view model around the given root, binds it and hands its tree
 * to the Tree control. Clicks on any node in that tree are raised as ItemSelected, and the Clear
 * button raises ClearItem. The Clear button is shown only when a positive selectedID was passed
 * in.
 */
using System;
using Common.Controls.Tree;
using FM.Common.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common;

using Common.Utilities;

namespace FM.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTreeItemPage
    {
        public event EventHandler<TreeNode> ItemSelected;
        public event EventHandler ClearItem;
        public SelectTreeItemViewModel ViewModel;

        public ToolbarItem ClearButton
        {
            get => _clearButton;
            set { if (Equals(_clearButton, value)) return; _clearButton = value; OnPropertyChanged(); }
        }
        private ToolbarItem _clearButton;

        /// <summary>
        /// Only the sign of selectedID matters: 0 or -1 leaves Clear hidden, while 5 shows it.
        /// </summary>
        public SelectTreeItemPage(string pageTitle, TreeNode root, int selectedID = 0)
        {
            ViewModel = new SelectTreeItemViewModel(root)
            {
                PageTitle = pageTitle
            };

            BindingContext = ViewModel;
            InitializeComponent();
            // Tree is created by InitializeComponent, so this must follow it.
            Tree.Root = ViewModel.Tree;
            ViewModel.IsItemSelected = selectedID > 0;

            ViewModel.Tree.DescendantClicked += TreeEntryClicked;


            SearchBarView.Placeholder = L.T("Search");
            SearchBarView.TextChanged += SearchTextChanged;
            SearchBarView.SearchButtonPressed += SearchButtonPressed;


            ClearButton = new ToolbarItem()
            {
                Icon = FileImageSource.FromFile("Close_white.png") as FileImageSource,
                Text = L.T("Clear"),
                Command = new ClickCommand(ClearEntryClicked),
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };

            //Set the clear button to active or innactive
            Device.BeginInvokeOnMainThread(() =>
            {
                // This runs on the main thread after the constructor returns, and the Contains
                // checks keep ClearButton from being added twice.
                if (ViewModel.IsItemSelected)
                {
                    if (!ToolbarItems.Contains(ClearButton)) ToolbarItems.Add(ClearButton);
                }
                else {
                    if (ToolbarItems.Contains(ClearButton)) ToolbarItems.Remove(ClearButton);
                }
            });
        }

        private void ClearEntryClicked()
        {
            // Null is passed as the event args, so handlers must only use the sender.
            ClearItem?.Invoke(this, null);
        }

        private void TreeEntryClicked(object sender, TreeNode node)
        {
            ItemSelected?.Invoke(this, node);
        }

        void SearchTextChanged(object sender, TextChangedEventArgs args)
        {
            // Filtering runs on every text change, so the search button only needs to remove
            // focus.
            Tree.Root.PerformSearch(args.NewTextValue);
        }

        void SearchButtonPressed(object sender, EventArgs e)
        {
            (sender as SearchBar)?.Unfocus();
        }
    }
}
