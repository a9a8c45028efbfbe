/*
 * Shows the given image bytes on a modal page; accepting or retaking pops the modal and then
 * raises ImageAccepted with the same bytes or ImageRejected.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.Utilities;
using Common.Extensions;
using Common;

namespace FMApp.Common.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DisplayImagePage : ContentPage
	{
		byte[] _image;

		public event EventHandler<byte[]> ImageAccepted;
		public event EventHandler ImageRejected;

		public DisplayImagePage(byte[] image)
		{
			InitializeComponent();
			_image = image;
			// The factory opens a fresh MemoryStream over _image on each call, so the view can
			// reload the image.
			ImageView.Source = ImageSource.FromStream(() => new MemoryStream(_image));
		}

		private void AcceptImageButton_Tapped(object sender, EventArgs e)
        {
			// The pop is started but not awaited, so subscribers are notified right away.
			Navigation.PopModalAsyncFixed();
			ImageAccepted?.Invoke(this, _image);
        }        

		private void RetakeImageButton_Tapped(object sender, EventArgs e)
		{
			Navigation.PopModalAsyncFixed();
			ImageRejected?.Invoke(this, e);
		}
	}
}
