/*
 * Shows one photo thumbnail for a form entry, with an optional overlay icon and caption, and
 * passes taps and long presses to the owning entry. Init inflates the layout, sets a grey
 * placeholder background and starts loading the thumbnail from the data cache. The success and
 * failure callbacks are both posted to the main thread and both end in UpdateUI, so overlay
 * visibility and caption appear only once loading has finished. DisposeImages lets the owner
 * release the drawables.
 */
using System;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Common.Controls.Form.Entries;
using Common.Models;
using Android.Graphics.Drawables;
using Common.Droid.Utilities;
using Android.Views;
using Android.Graphics;
using Common.Utilities;

namespace Common.Droid.Controls
{
    public class PhotoView : RelativeLayout
    {
        readonly PhotoFormEntry Entry;
        readonly DocumentFile Photo;

        ImageView PhotoImageView;
        ImageView LockImageView;
        TextView CaptionTextView;
        RelativeLayout MainContainer;

        public PhotoView(Context context, PhotoFormEntry entry, DocumentFile photo) : base(context)
        {
            Entry = entry;
            Photo = photo;

            Init();
        }

        void Init()
        {
            Inflate(Context, Resource.Layout.form_entry_photoview, this);

            PhotoImageView = FindViewById<ImageView>(Resource.Id.photoImageView);
            LockImageView = FindViewById<ImageView>(Resource.Id.lockImageView);
            CaptionTextView = FindViewById<TextView>(Resource.Id.captionTextView);
            MainContainer = FindViewById<RelativeLayout>(Resource.Id.mainPhotoView);
            MainContainer.Clickable = true;
            MainContainer.Click += Clicked;
            MainContainer.LongClick += Long_Clicked;


            // The overlay image is set whenever a name exists. Whether it is actually shown is
            // decided later in UpdateUI by ShowOverlayImage.
            string overlayImage = Photo.GetOverlayImage();
            if (overlayImage != null)
            {
                LockImageView.SetImageResource(ResourceManager.GetDrawableByName(overlayImage));
            }

            PhotoImageView.SetBackgroundColor(CalbedexUtil.LighterGray.ToAndroid());

            // The thumbnail is requested at the configured entry height; GetDimension returns that
            // height in pixels.
            var height = (int)Resources.GetDimension(Resource.Dimension.form_photo_entry_height);
            ImageViewUtilities.SetImageBitmapFromDataCache(PhotoImageView, Photo.ThumbnailPath, height, () =>
            {
                // Load callbacks may arrive off the UI thread, so all view changes are posted to
                // the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(SetImage_Completed);
            }, (Exception error) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(SetImage_Failed);
            });
        }

        void Clicked(object sender, EventArgs e)
        {
            Entry.PhotoClicked?.Invoke(Photo);
        }

        async void Long_Clicked(object sender, View.LongClickEventArgs e)
        {
            await Entry.Image_LongPressed(Photo);
        }

        void SetImage_Completed()
        {
            // The placeholder colour is cleared only on success, so the grey box stays visible
            // when loading fails.
            PhotoImageView.SetBackgroundColor(Color.Transparent);
            UpdateUI();
        }

        void SetImage_Failed()
        {
            UpdateUI();
        }

        void UpdateUI()
        {
            LockImageView.Visibility = Photo.ShowOverlayImage ? ViewStates.Visible : ViewStates.Gone;
            // A caption that is only whitespace hides the view, but it is still assigned as the
            // text.
            CaptionTextView.Visibility = string.IsNullOrWhiteSpace(Photo.Caption) ? ViewStates.Gone : ViewStates.Visible;
            CaptionTextView.Text = Photo.Caption;
        }

        public void DisposeImages()
        {
            var drawable = PhotoImageView.Drawable;
            // The image is detached before its drawable is disposed, so the view never draws a
            // disposed drawable.
            PhotoImageView.SetImageBitmap(null);
            drawable?.Dispose();

            var lockDrawable = LockImageView.Drawable;
            LockImageView.SetImageBitmap(null);
            lockDrawable?.Dispose();
        }
    }
}
