/*
 * Adapts a file-store cell to a native Android list row whose look follows the cell's properties.
 * GetCellCore reuses a recycled FileStoreCellViewGroup when Android offers one, or builds a new
 * one, and then fills every widget from the cell. The renderer keeps the view it last returned,
 * and OnCellPropertyChanged sends each later property change to the matching Update method on that
 * view. The view keeps the cell and its binding context, so the drop-down image's click reports
 * the item currently shown, even after the row has been recycled.
 */
using System;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Widget;
using Common.Controls.Cells;
using Common.Droid.Utilities;
using Android.Views.Animations;

namespace Common.Droid.CustomRenderers.Cells
{
    class FileStoreCellRenderer : CellRenderer
    {
		/// <summary>
		/// The view most recently returned by GetCellCore; it stays null until the first call,
		/// which is why property changes are ignored before then.
		/// </summary>
		FileStoreCellViewGroup fileStoreCellView;

		protected override View GetCellCore(Xamarin.Forms.Cell item, View convertView, ViewGroup parent, Context context)
		{
			FileStoreCell cell = (FileStoreCell)item;
			base.Cell = cell;
			ListView listview = (ListView)parent;
			// Sets the parent list's selection highlight on each call and draws it above the row
			// content.
			listview.SetSelector(Resource.Drawable.selectable_item_background);
			listview.SetDrawSelectorOnTop(true);
			// A recycled row of another type gives null here and a fresh view is built; a matching
			// one is refilled in place, which avoids inflating the layout again.
			fileStoreCellView = convertView as FileStoreCellViewGroup;
			if (fileStoreCellView == null)
			{
				fileStoreCellView = new FileStoreCellViewGroup(context, cell);
			}
			else
			{
				fileStoreCellView.UpdateUI(cell);
			}
			return fileStoreCellView;
		}

		protected override void OnCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnCellPropertyChanged(sender, e);

			// Property changes can arrive before any view has been created.
			if (fileStoreCellView == null)
			{
				// No view yet for this property (typically during cell UI initialization)
				return;
			}

			FileStoreCell fileStoreCell = (FileStoreCell)Cell;
			// Each known property refreshes only its own widget; any other property name falls to
			// the default case and changes nothing.
			switch (e.PropertyName)
			{
				case nameof(FileStoreCell.Icon):
					fileStoreCellView.UpdateIcon(fileStoreCell.Icon);
					break;

				case nameof(FileStoreCell.IconTintColor):
					fileStoreCellView.UpdateIconTintColor(fileStoreCell.IconTintColor);
					break;

				case nameof(FileStoreCell.Text):
					fileStoreCellView.UpdateText(fileStoreCell.Text);
					break;

				case nameof(FileStoreCell.TextColor):
					fileStoreCellView.UpdateTextColor(fileStoreCell.TextColor);
					break;

				case nameof(FileStoreCell.Description):
					fileStoreCellView.UpdateDescription(fileStoreCell.Description);
					break;

				case nameof(FileStoreCell.Detail):
					fileStoreCellView.UpdateDetail(fileStoreCell.Detail);
					break;

				case nameof(FileStoreCell.ShowDrawing):
					fileStoreCellView.UpdateDrawingVisibility(fileStoreCell.ShowDrawing);
					break;

				case nameof(FileStoreCell.ShowDropDown):
					fileStoreCellView.UpdateDropDownVisibility(fileStoreCell.ShowDropDown);
					break;

				case nameof(FileStoreCell.OfflineStatusIcon):
					fileStoreCellView.UpdateOfflineStatusIcon(fileStoreCell.OfflineStatusIcon);
					break;

				case nameof(FileStoreCell.ShowStatusIcon):
					fileStoreCellView.UpdateStatusIconVisibility(fileStoreCell.ShowStatusIcon);
					break;

				case nameof(FileStoreCell.OfflineIsBusy):
					fileStoreCellView.UpdateOfflineIsBusy(fileStoreCell.OfflineIsBusy);
					break;

				default:
					break;
			}

		}
	}

	/// <summary>
	/// Native row view for a FileStoreCell: it inflates the file_store_cell layout into itself and
	/// offers one Update method per cell property, which both the full refresh and single-property
	/// changes use.
	/// </summary>
	class FileStoreCellViewGroup : FrameLayout
    {
		ImageView iconImageView;
		TextView titleTextView;
		TextView descriptionTextView;
		ImageView drawingImageView;
		TextView detailTextView;
		ImageView offlineStatusIconImageView;
		ImageView dropdownImageView;
		FileStoreCell fileStoreCell;
		/// <summary>
		/// Captured in UpdateUI and passed to the cell when the drop-down is clicked, so the click
		/// names the item bound at the last refresh.
		/// </summary>
		object BindingContext;

		public FileStoreCellViewGroup(Context context, FileStoreCell cell) : base(context)
        {
			InitializeUI(context, cell );
		}

		void InitializeUI(Context context, FileStoreCell cell)
		{
			fileStoreCell = cell;
			(context as Android.App.Activity)?.LayoutInflater.Inflate(Resource.Layout.file_store_cell, this, true);
			iconImageView = FindViewById<ImageView>(Resource.Id.fileStoreCellIcon);
			titleTextView = FindViewById<TextView>(Resource.Id.fileStoreCellText);
			descriptionTextView = FindViewById<TextView>(Resource.Id.fileStoreCellDescription);
			detailTextView = FindViewById<TextView>(Resource.Id.fileStoreCellDetail);
			drawingImageView = FindViewById<ImageView>(Resource.Id.fileStoreCellDrawing);
			offlineStatusIconImageView = FindViewById<ImageView>(Resource.Id.fileStoreCellOfflineStatusIcon);
			dropdownImageView = FindViewById<ImageView>(Resource.Id.fileStoreCellDropDownImage);

			UpdateUI(fileStoreCell);

			// Subscribed once per view, not per refresh, so a recycled view never stacks handlers;
			// Dispose removes it.
			dropdownImageView.Click += MoreButtonClicked;
		}

		/// <summary>
		/// The order matters: the icon is set before its tint, because the tint acts on the
		/// drawable currently held by the icon view, and the offline status icon is set before its
		/// spin animation and visibility are applied.
		/// </summary>
		internal void UpdateUI(FileStoreCell newCell)
		{
			fileStoreCell = newCell;
			BindingContext = newCell.BindingContext;
			UpdateIcon(newCell.Icon);
			UpdateIconTintColor(newCell.IconTintColor);
			UpdateText(newCell.Text);
			UpdateTextColor(newCell.TextColor);
			UpdateDescription(newCell.Description);
			UpdateDetail(newCell.Detail);
			UpdateDrawingVisibility(newCell.ShowDrawing);
			UpdateOfflineStatusIcon(newCell.OfflineStatusIcon);
			UpdateOfflineIsBusy(newCell.OfflineIsBusy);
			UpdateStatusIconVisibility(newCell.ShowStatusIcon);
			UpdateDropDownVisibility(newCell.ShowDropDown);
		}

		private void MoreButtonClicked(object sender, EventArgs e)
		{
			fileStoreCell.InvokeMoreButtonClicked(BindingContext);
		}

		internal  void UpdateIcon(string iconSource)
		{
			// A null or empty name leaves the image that is already showing, which on a recycled
			// view is the previous row's icon.
			if (!string.IsNullOrEmpty(iconSource))
			{
				iconImageView.SetImageResource(ResourceManager.GetDrawableByName(iconSource));
			}
		}

		internal void UpdateIconTintColor(Xamarin.Forms.Color iconTintColor)
		{
			iconImageView.Drawable.SetTintColor(iconTintColor);
		}

		internal void UpdateText(string text)
		{
			titleTextView.Text = text;
		}

		internal void UpdateTextColor(Xamarin.Forms.Color textColor)
		{
			titleTextView.SetTextColor(textColor.ToAndroid());
		}

		internal void UpdateDescription(string description)
		{
			// An empty description collapses the view with Gone, so it takes no space, rather than
			// showing a blank line.
			if (!string.IsNullOrEmpty(description))
			{
				descriptionTextView.Text = description;
				descriptionTextView.Visibility = ViewStates.Visible;
			}
			else
			{
				descriptionTextView.Visibility = ViewStates.Gone;
			}
		}

		internal void UpdateDetail(string detail)
		{
			if (!string.IsNullOrEmpty(detail))
			{
				detailTextView.Text = detail;
				detailTextView.Visibility = ViewStates.Visible;
			}
			else
			{
				detailTextView.Visibility = ViewStates.Gone;
			}
		}

		internal void UpdateDrawingVisibility(bool showDrawing)
		{
			drawingImageView.Visibility = showDrawing ? ViewStates.Visible : ViewStates.Gone;
		}

		internal void UpdateOfflineStatusIcon(string offlineStatusIcon)
		{
			if (!string.IsNullOrEmpty(offlineStatusIcon))
			{
				offlineStatusIconImageView.SetImageResource(ResourceManager.GetDrawableByName(offlineStatusIcon));
			}
		}

		internal void UpdateOfflineIsBusy(bool offlineIsBusy)
		{
			if (offlineIsBusy)
			{
				// Spins the status icon around its own centre (pivot 0.5, 0.5 of its size), one
				// full turn every 2000 ms at constant speed; RepeatCount -1 repeats without end
				// until it is cancelled.
				RotateAnimation rotate = new RotateAnimation(0, 360, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
				{
					StartOffset = 0L,
					Duration = 2000,
					RepeatCount = -1,
					Interpolator = new LinearInterpolator()
				};
				offlineStatusIconImageView.StartAnimation(rotate);
			}
			else
			{
				// Cancels only an animation that is attached; when no spin is running, nothing
				// happens.
				offlineStatusIconImageView.Animation?.Cancel();
			}
		}

		internal void UpdateStatusIconVisibility(bool showStatusIcon)
		{
			offlineStatusIconImageView.Visibility = showStatusIcon ? ViewStates.Visible : ViewStates.Gone;
		}

		internal void UpdateDropDownVisibility(bool showDropDown)
		{
			dropdownImageView.Visibility = showDropDown ? ViewStates.Visible : ViewStates.Gone;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches the click handler before the base view is disposed, so the view no
				// longer holds the handler.
				dropdownImageView.Click -= MoreButtonClicked;
			}
			base.Dispose(disposing);
		}
	}
}
