/*
 * Builds the Android row for one node of a tree shown in a list. Each call inflates a new
 * TreeViewCell layout and fills it from the TreeNode in the cell's binding context: title, indent
 * and an expand arrow. The node is kept in a renderer field, and the click handlers forward taps
 * to it. Nodes with descendants get a bold title, an arrow and an expand tap area, while leaves
 * get a plain title and no arrow.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Common.Controls;
using Common.Controls.Tree;
using Common.Droid.Utilities;
using System;
using Xamarin.Forms.Platform.Android;
using TreeNode = Common.Controls.Tree.TreeNode;
using DroidView = Android.Views.View;

namespace Common.Droid.CustomRenderers
{
	class TreeViewCellRenderer : CellRenderer
	{
		TreeViewCell cell;
		/// <summary>
		/// Node from the latest GetCellCore call; the OnClicked and OnExpand handlers act on this
		/// field.
		/// </summary>
		TreeNode node;
		protected override DroidView GetCellCore(Xamarin.Forms.Cell item, DroidView convertView, Android.Views.ViewGroup parent, Android.Content.Context context)
		{
			node = (item as TreeViewCell)?.BindingContext as TreeNode;

			ListView listview = (ListView)parent;
			listview.SetSelector(Resource.Drawable.selectable_item_background);
			listview.SetDrawSelectorOnTop(true);

			DroidView droidView = convertView;
			// A new layout is inflated on every call, and its result replaces convertView.
			droidView = ((Android.App.Activity)context).LayoutInflater.Inflate(Resource.Layout.TreeViewCell, null);
			var indentView = droidView.FindViewById<DroidView>(Resource.Id.treeviewIndentView);
			var treeviewContainer = droidView.FindViewById<LinearLayout>(Resource.Id.treeviewContainer);
			var title = droidView.FindViewById<TextView>(Resource.Id.treeviewTitle);
			var expandContainer = droidView.FindViewById<LinearLayout>(Resource.Id.treeviewExpandContainer);
			var expandBtn = droidView.FindViewById<ImageView>(Resource.Id.treeviewExpandBtn);

			// Taps on the row body report a click for every node; only nodes with descendants also
			// get a separate tap target that expands them.
			if (node.DescendantIncluded)
			{
				expandContainer.Click += OnExpand;
				treeviewContainer.Click += OnClicked;
			}
			else
			{
				treeviewContainer.Click += OnClicked;
			}

			if (title != null)
			{
				title.Text = node.Title;
			}

			if (indentView != null)
			{
				// IndentWidth is taken in dp, cast to an int and converted to pixels, so the
				// indent keeps the same physical size on any screen density.
				indentView.LayoutParameters.Width = Utils.PixelsFromDp((int)node.IndentWidth);
			}

			if (expandBtn != null)
			{
				if (node.DescendantIncluded)
				{
					title.SetTypeface(null, TypefaceStyle.Bold);
					// The arrow points down when the node is expanded and right when it is
					// collapsed.
					if (node.IsExpanded)
					{
						expandBtn.SetImageResource(Resource.Drawable.Tree_ArrowDown);
					}
					else
					{
						expandBtn.SetImageResource(Resource.Drawable.Tree_ArrowRight);
					}
				}
				else
				{
					title.SetTypeface(null, TypefaceStyle.Normal);
					// Gone removes the expand area from the layout, so a leaf's title is not
					// pushed sideways by an empty arrow slot.
					expandContainer.Visibility = ViewStates.Gone;
				}
			}

			return droidView;
		}

		void OnClicked(object sender, EventArgs e)
		{
			node.OnClicked(null);
		}

		void OnExpand(object sender, EventArgs e)
		{
			node.OnExpand();
		}
	}

}
