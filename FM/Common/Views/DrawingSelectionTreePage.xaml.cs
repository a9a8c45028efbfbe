/*
 * Builds a selectable tree of drawings and level cuts and reports which leaf the user picks. Both
 * constructors end in Init, which wraps the items in a view model, binds it to the page and hooks
 * the tree root's DescendantClicked event. Row selection expands expandable nodes and clicks the
 * others. A click raises DrawingItemSelected or LevelCutItemSelected depending on the item's Type.
 * When the items source first changes, the page scrolls once to the selected node, and search text
 * is passed to the tree root.
 */
using FM.Common.Models;
using FM.Common.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;
using FM.Common.Controls;
using System.Collections.Generic;
using MR.Gestures;
using Common.Utilities;
using Common.Controls;
using Common.Controls.Tree;
using FM.Service;

namespace FM.Common.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DrawingSelectionTreePage : global::Common.Controls.ExtendedContentPage
	{
		DrawingSelectionTreeViewModel ViewModel;
		bool IsDisposed;
		public DrawingSelectionMode Mode;
		/// <summary>
		/// Cleared by the first scroll attempt, so later ItemsSource changes never scroll again.
		/// </summary>
		bool ScrollToSelectedItemOnStart = true;
		public event EventHandler<HierarchicalDrawingItem> DrawingItemSelected;
		public event EventHandler<HierarchicalDrawingItem> LevelCutItemSelected;

		public DrawingSelectionTreePage(DrawingSelectionMode mode, List<DrawingHierarchyItem> hierarchy, int DrawingMasterID, Func<HierarchicalDrawingItem, int> itemToCount = null)
		{
			// Converts the service hierarchy into HierarchicalDrawingItem trees so both
			// constructors share Init.
			var selection = GetDrawingItemsRec(hierarchy);
			Init(mode, selection, DrawingMasterID, itemToCount);
		}

		public DrawingSelectionTreePage(DrawingSelectionMode mode, List<HierarchicalDrawingItem> selection, int DrawingMasterID,  Func<HierarchicalDrawingItem, int> itemToCount = null)
		{
			Init(mode, selection, DrawingMasterID, itemToCount);
		}

		private void Init(DrawingSelectionMode mode, List<HierarchicalDrawingItem> selection, int DrawingMasterID, Func<HierarchicalDrawingItem, int> itemToCount = null)
		{
			ViewModel = new DrawingSelectionTreeViewModel(selection, DrawingMasterID, null, itemToCount);
			BindingContext = ViewModel;
			InitializeComponent();

		
			// With a null root the click handler is not attached and the tree view gets no root.
			if (ViewModel.DrawingDrawingTreeRoot != null)
			{
				ViewModel.DrawingDrawingTreeRoot.DescendantClicked += DrawingTree_DescendantClicked;
				DrawingTreeView.Root = ViewModel.DrawingDrawingTreeRoot;
			}
		}

		/// <summary>
		/// A null hierarchy yields an empty list. Each level is copied field by field, with Type
		/// cast numerically between the enums and Drawing left unset.
		/// </summary>
		private List<HierarchicalDrawingItem> GetDrawingItemsRec(List<DrawingHierarchyItem> hierarchy)
		{
			List<HierarchicalDrawingItem> selection = new List<HierarchicalDrawingItem>();
			if (hierarchy != null)
			{
				foreach (var item in hierarchy)
				{
					HierarchicalDrawingItem newItem = new HierarchicalDrawingItem()
					{
						BuildingBaseID = item.BuildingBaseID,
						DrawingID = item.DrawingID,
						Header = item.Header,
						Label = item.Label,
						LevelExternalID = item.LevelExternalID,
						Type = (DrawingHierarchyType)item.Type
					};

					// Null and empty Children both end up as an empty list, so callers never see
					// null children.
					if (item.Children?.Count > 0)
					{
						var children = GetDrawingItemsRec(item.Children);
						newItem.Children = children;
					}
					else
					{
						newItem.Children = new List<HierarchicalDrawingItem>();
					}

					selection.Add(newItem);
				}
			}

			return selection;
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (ViewModel.Building is null)
			{
				ShowBuildingSelectionPage();
			}
		}

		private void DrawingTreeView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Null or non-DrawingTreeNode selections are ignored.
			if (!(e.SelectedItem is DrawingTreeNode selectedNode))
			{
				// Ignore if we get reselected because of collapse
				return;
			}

			if (selectedNode.IsExpandable)
			{
				selectedNode.OnExpand();
			}
			else
			{
				selectedNode.OnClicked();
			}
		}

		private void DrawingTreeView_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(DrawingTreeView.ItemsSource))
			{
				// Run this transition by delaying TreeView update
				// to avoid lag in the transition
				Task.Delay(25).ContinueWith(t => Xamarin.Forms.Device.BeginInvokeOnMainThread(ScrollToSelectedItem));
			}
		}

		void ScrollToSelectedItem()
		{
			// A pending delayed call may fire after DisposePage, so IsDisposed stops it from
			// touching the view.
			if (!ScrollToSelectedItemOnStart || IsDisposed)
			{
				return;
			}

			ScrollToSelectedItemOnStart = false;

			// Entries that are not DrawingTreeNode count as unselected. Only the first selected
			// node is scrolled to.
			var selectedItem = DrawingTreeView.ItemsSource.GetList().FirstOrDefault(x => (x as DrawingTreeNode)?.IsSelected ?? false);
			if (selectedItem != null)
			{
				DrawingTreeView.ScrollToItem(selectedItem, ScrollToPosition.MakeVisible, false);
            }
        }



		private void ShowBuildingSelectionPage()
		{

		}


		private void DrawingTree_DescendantClicked(object sender, TreeNode treeNode)
        {
            // Assumes every clicked node is a DrawingTreeNode whose DataObject is a
            // HierarchicalDrawingItem; otherwise the cast throws InvalidCastException.
            var drw = (DrawingTreeNode)treeNode;
            SearchBarView.Unfocus();
			HierarchicalDrawingItem hierarchicalDrawingItem = (HierarchicalDrawingItem)drw.DataObject;

			// Item types other than Drawing and LevelCut raise no event.
			if (hierarchicalDrawingItem.Type == DrawingHierarchyType.Drawing)
            {
                DrawingItemSelected?.Invoke(this, hierarchicalDrawingItem);
            }
            else if (hierarchicalDrawingItem.Type == DrawingHierarchyType.LevelCut)
            {
                LevelCutItemSelected?.Invoke(this, hierarchicalDrawingItem);

            }
        }


        private void SearchBar_OnSearchButtonPressed(object sender, EventArgs e)
		{
			SearchBarView?.Unfocus();
		}

		private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
		{
            ViewModel.DrawingDrawingTreeRoot.PerformSearch(e.NewTextValue);
        }

		public override void DisposePage()
		{
			base.DisposePage();
			// Set after base disposal so the delayed ScrollToSelectedItem returns early.
			IsDisposed = true;
		}
	}

	public class HierarchicalDrawingItem
    {
        public int BuildingBaseID { get; set; }
        public int DrawingID { get; set; }
        public ViewDrawing Drawing { get; set; }
        public DrawingHierarchyType Type { get; set; }
        public string Header { get; set; }
        public string Label { get; set; }
        public List<HierarchicalDrawingItem> Children { get; set; }
        public string LevelExternalID { get; set; }
    }
}
