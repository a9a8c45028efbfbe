/*
 * Previews a 360 photo on a SphericalView and lets the user keep it, replace it or cancel. Retake
 * asks the Photo360Manager for a new photo and shows it in place of the current one. Use photo
 * raises ConfirmClicked with whichever photo is shown and the callout item given at construction.
 * When the page disappears, the view is disposed and Popped is raised.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace FMApp.Views
{
    public class Photo360PreviewPage : ContentPage
    {
        public event EventHandler<Photo360PreviewPageResult> ConfirmClicked;
        public event EventHandler Popped;

        readonly Photo360Manager manager;
        readonly SphericalView sphericalView;
        PhotoFile photo;

        public Photo360PreviewPage(Photo360Manager manager, PhotoFile photo, DrawingCalloutItem item)
        {
            this.manager = manager;
            Title = L.T("360 photo");

            sphericalView = new SphericalView { VerticalOptions = LayoutOptions.FillAndExpand };
            ShowPhoto(photo);

            var retake = new Button { Text = L.T("Take another") };
            retake.Clicked += Retake_Clicked;
            var confirm = new Button { Text = L.T("Use photo") };
            // this.photo is read at click time, so a retaken photo is the one sent.
            confirm.Clicked += (sender, e) => ConfirmClicked?.Invoke(this, new Photo360PreviewPageResult { Photo = this.photo, Item = item });

            Content = new StackLayout { Children = { sphericalView, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { retake, confirm } } } };
            ToolbarItems.Add(new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary, Command = new Command(() => Navigation.PopModalAsyncFixed()) });
        }

        void ShowPhoto(PhotoFile photo)
        {
            this.photo = photo;
            // The stream is closed as soon as SetTexture returns.
            using (var stream = File.OpenRead(photo.ImageFilePath))
            {
                sphericalView.SetTexture(stream, new List<string> { "photo" });
            }
        }

        async void Retake_Clicked(object sender, EventArgs e)
        {
            var other = await manager.TakePicture();
            // A null result, from a cancelled or unreadable pick, keeps the current photo.
            if (other != null)
                ShowPhoto(other);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            sphericalView.Dispose();
            Popped?.Invoke(this, EventArgs.Empty);
        }
    }
}
