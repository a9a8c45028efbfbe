/*
 * Renders a ListItemCell as a native Android row and keeps that row in step with the cell.
 * GetCellCore reuses a recycled ListItemCellView or inflates a new one, and UpdateUI refills every
 * part from the cell. Later property changes are routed through OnCellPropertyChanged to the
 * Update method for the affected part. IsEnabled feeds two parts: the label colour and whether the
 * more button shows.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using Common.Controls;
using Common.Droid.Utilities;
using Xamarin.Forms.Platform.Android;
using FormsColor = Xamarin.Forms.Color;
using DroidView = Android.Views.View;
using DroidViewGroup = Android.Views.ViewGroup;

namespace Common.Droid.CustomRenderers.Cells
{
	public class ListItemCellRenderer : CellRenderer
	{
		ListItemCellView cellView;

		protected override DroidView GetCellCore(Xamarin.Forms.Cell item, DroidView convertView, DroidViewGroup parent, Context context)
		{
			ListView listview = (ListView)parent;
			listview.SetSelector(Resource.Drawable.selectable_item_background);
			listview.SetDrawSelectorOnTop(true);

			ListItemCell cell = (ListItemCell)item;
			base.Cell = cell;
			// A recycled view of the right type is rebound to the new cell and not rebuilt.
			cellView = convertView as ListItemCellView;
			if (cellView == null)
			{
				cellView = new ListItemCellView(context, cell);
			}
			else
			{
				cellView.UpdateUI(cell);
			}

			return cellView;
		}

		protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnCellPropertyChanged(sender, e);

			// Some properties share a refresh: Icon and IconTint both redraw the icon, and Label
			// and FontAttribute both redraw the label. IsEnabled refreshes the label and the more
			// button, because both read it.
			switch (e.PropertyName)
			{
				case nameof(ListItemCell.Icon):
				case nameof(ListItemCell.IconTint):
					cellView.UpdateIcon();
					break;
				case nameof(ListItemCell.Label):
				case nameof(ListItemCell.FontAttribute):
					cellView.UpdateLabel();
					break;
				case nameof(ListItemCell.HorizontalDetail):
					cellView.UpdateHorizontalDetail();
					break;
				case nameof(ListItemCell.VerticalDetail):
					cellView.UpdateVerticalDetail();
					break;
				case nameof(ListItemCell.Accessory):
					cellView.UpdateAccessory();
					break;
				case nameof(ListItemCell.ShowMoreButton):
					cellView.UpdateMoreButton();
					break;
				case nameof(ListItemCell.IsEnabled):
					cellView.UpdateLabel();
					cellView.UpdateMoreButton();
					break;
				default:
					break;
			}

		}
	}

	/// <summary>
	/// Row layout for a ListItemCell. Each Update method reads from the cell stored in
	/// listItemCell, so UpdateUI must set that field before any of them run.
	/// </summary>
	public class ListItemCellView : LinearLayout
	{
		ListItemCell listItemCell;
		TextView titleTextView;
		TextView verticalDetailView;
		TextView horizontalDetailView;
		ImageView iconImageView;
		ImageView moreImageView;
		ImageView accessoryView;

		public ListItemCellView(Context context, ListItemCell cell) : base(context)
		{
			(context as Android.App.Activity).LayoutInflater.Inflate(Resource.Layout.list_item_cell, this, true);
			iconImageView = FindViewById<ImageView>(Resource.Id.iconImageView);
			titleTextView = FindViewById<TextView>(Resource.Id.titleView);
			verticalDetailView = FindViewById<TextView>(Resource.Id.verticalDetailView);
			horizontalDetailView = FindViewById<TextView>(Resource.Id.horizontalDetailView);
			moreImageView = FindViewById<ImageView>(Resource.Id.moreImageView);
			accessoryView = FindViewById<ImageView>(Resource.Id.accessoryView);

			// Hooked once in the constructor; the handler reads listItemCell at click time, so it
			// still reaches the right cell after the view is rebound.
			moreImageView.Click += MoreImageView_Click;

			UpdateUI(cell);
		}

		internal void UpdateUI(ListItemCell cell)
		{
			listItemCell = cell;

			UpdateIcon();
			UpdateLabel();
			UpdateHorizontalDetail();
			UpdateVerticalDetail();
			UpdateAccessory();
			UpdateMoreButton();
		}

		public void UpdateIcon()
		{
			// Null, empty or whitespace-only icon names hide the icon entirely.
			if (string.IsNullOrWhiteSpace(listItemCell.Icon))
			{
				iconImageView.Visibility = ViewStates.Gone;
				return;
			}

			iconImageView.Visibility = ViewStates.Visible;
			iconImageView.SetImageResource(ResourceManager.GetDrawableByName(listItemCell.Icon));
			// Tint is applied only when a colour other than the Forms default is set; otherwise
			// the drawable keeps its own colours.
			if (listItemCell.IconTint != FormsColor.Default)
			{
				iconImageView.Drawable?.SetTintColor(listItemCell.IconTint);
			}
		}

		public void UpdateLabel()
		{
			// Enabled rows use black text and disabled rows light grey.
			titleTextView.SetTextColor(listItemCell.IsEnabled ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray);
			titleTextView.SetText(listItemCell.Label, TextView.BufferType.Normal);
			titleTextView.ApplyFontAttribute(listItemCell.FontAttribute);
		}

		public void UpdateHorizontalDetail()
		{
			if (string.IsNullOrWhiteSpace(listItemCell.HorizontalDetail))
			{
				horizontalDetailView.Visibility = ViewStates.Gone;
				return;
			}

			horizontalDetailView.SetText(listItemCell.HorizontalDetail, TextView.BufferType.Normal);
			horizontalDetailView.Visibility = ViewStates.Visible;
		}

		public void UpdateVerticalDetail()
		{
			if (string.IsNullOrWhiteSpace(listItemCell.VerticalDetail))
			{
				verticalDetailView.Visibility = ViewStates.Gone;
				return;
			}

			verticalDetailView.SetText(listItemCell.VerticalDetail, TextView.BufferType.Normal);
			verticalDetailView.Visibility = ViewStates.Visible;
		}

		public void UpdateAccessory()
		{
			accessoryView.SetAccessoryImage(listItemCell.Accessory);
		}

		public void UpdateMoreButton()
		{
			// Shown only when the cell asks for the button and is enabled, so a disabled row never
			// offers it.
			moreImageView.Visibility = listItemCell.ShowMoreButton && listItemCell.IsEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

		private void MoreImageView_Click(object sender, System.EventArgs e)
		{
			listItemCell.InvokeMoreButtonClicked();
		}
	}
}
