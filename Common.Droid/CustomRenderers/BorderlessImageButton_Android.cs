/*
 * Native Android view behind the borderless image button: a RelativeLayout that inflates either a
 * text-only layout or an image layout, then copies the element's text, text color and image into
 * it.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Common.Droid.CustomRenderers;
using Common.Droid.Utilities;
using Common.Utilities;

namespace Common.Droid.CustomRenderers
{
    public class BorderlessImageButton_Android : RelativeLayout
	{
		ImageView ivIcon;
		TextView tvLabel;

        public BorderlessImageButton_Android(Context context, Common.Controls.BorderlessImageButton button) : base(context)
        {
            // The layout is chosen once, by whether the element has an Image at construction time;
            // Update never reinflates it.
            View.Inflate(Context, button.Image == null ? Resource.Layout.borderless_text_button : Resource.Layout.borderless_image_button, this);
            ivIcon = FindViewById<ImageView>(Resource.Id.ivIcon);
            tvLabel = FindViewById<TextView>(Resource.Id.tvLabel);

            this.Clickable = true;
        }

        public void Update(Common.Controls.BorderlessImageButton button)
        {
            if (tvLabel != null)
            {
                tvLabel.Text = button.Text;
                tvLabel.SetTextColor(Utils.XamarinColorToAndroidColor(button.TextColor));
                // Blank or whitespace text collapses the label with Gone, so it takes no space in
                // the layout.
                tvLabel.Visibility = string.IsNullOrWhiteSpace(button.Text) ? ViewStates.Gone : ViewStates.Visible;
            }            
            ivIcon?.SetImageResource(Utils.GetResourceIdFromImageSource(button.Image));
        }
    }
}
