/*
 * A Xamarin.Forms modal page for building an image registration from either an ordinary photo or a
 * 360 photo. The view model raises events for taking, removing and sending a picture, and the page
 * answers each one by pushing capture pages, feeding the chosen bytes back through SelectPicture,
 * and showing or hiding the spherical view. Sending checks that a name and photo exist, queues an
 * ImageRegistrationAction in the outbox on a background task, then disposes the spherical view and
 * closes the page. The Is3D flag, set on both the view model and the registration, decides whether
 * the bytes are also drawn as a spherical texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Common.Caching;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;

using FM.Assets.Caching;

using FMApp.Common.Controls;
using FMApp.Assets.ViewModels;
using FMApp.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Assets.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddImageRegistrationPage : ContentPage
    {
        private Page parentPage;

        public AddImageRegistrationViewModel ViewModel;
        public event EventHandler AddImageRegistrationSent;

        public AddImageRegistrationPage(AddImageRegistrationViewModel vm)
        {
            this.ViewModel = vm;
            // The view model raises these events from its commands, and the page carries out the
            // navigation and view work that each one needs.
            this.ViewModel.TakePictureHandler += TakePictureHandler;
            this.ViewModel.TakeOscPictureHandler += TakeOscPictureHandler;
            this.ViewModel.SendImageRegistrationHandler += Send_Clicked;
            this.ViewModel.RemoveImageHandler += RemoveImageHandler;
            BindingContext = this.ViewModel;

            this.InitializeComponent();
            // SphericalView exists only after InitializeComponent, so this subscription has to
            // come after it.
            this.SphericalView.TextureLoadedHandler += TextureLoaded;

            // On iOS the send button loses its icon, and a left-side Cancel item is added that
            // closes the modal page without sending.
            if (Device.OS == TargetPlatform.iOS)
            {
                SendButton.Icon = null;
                var toolbarItem = new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary };
                toolbarItem.Command = new Command(x =>
                {
                    Navigation.PopModalAsyncFixed();
                });
                toolbarItem.SetIsLeftBarButton(true);
                ToolbarItems.Add(toolbarItem);
            }
        }

        private void TextureLoaded(object sender, EventArgs e)
        {
            // Redraws once a texture set through SetTexture has finished loading, so the new photo
            // appears.
            this.SphericalView?.Renderer.RequestRefresh();
        }

        private void SetSphericalViewVisibility(bool visible)
        {
            // Only Android toggles the renderer itself; on other platforms this method only
            // requests a refresh when visible is true.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.SphericalView?.SetRendererVisibility(visible);
            }
            if (visible)
            {
                this.SphericalView?.Renderer.RequestRefresh();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restores rendering from the view's current IsVisible when the page comes back, for
            // example after a capture page closes.
            SetSphericalViewVisibility(this.SphericalView.IsVisible);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops rendering while the page is covered, such as while capture or preview pages
            // are pushed on top.
            SetSphericalViewVisibility(false);
        }

        private async void TakePictureHandler(object sender, EventArgs e)
        {
            // The old photo is cleared and the flat mode is set before capture, so a cancelled
            // capture leaves no stale photo behind.
            this.ViewModel.ImgReg.Photo = null;
            this.ViewModel.Is3D = false;
            this.ViewModel.ImgReg.Is3D = false;

            AddSinglePhotoPage photoPage = new AddSinglePhotoPage(null);
            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe once it has fired.
            EventHandler<PhotoFile> onFinished = null;
            onFinished = (s1, photo) =>
            {
                // Unsubscribing, closing the photo page and selecting the bytes all run together
                // on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    photoPage.Finished -= onFinished;
                    this.Navigation.PopModalAsyncFixed();
                    this.ViewModel.SelectPicture(photo.FileBytes);
                    ForceLayout();
                });
            };
            photoPage.Finished += onFinished;
            await Navigation.PushModalAsyncFixed(photoPage);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void TakeOscPictureHandler(object sender, EventArgs e)
        {
            this.ViewModel.ImgReg.Photo = null;
            this.ViewModel.Is3D = true;
            this.ViewModel.ImgReg.Is3D = true;
            Take360Photo(new DrawingCalloutItem());
        }

        private async void Take360Photo(DrawingCalloutItem item)
        {
            Photo360Manager photo360Manager = new Photo360Manager(this);
            var photo = await photo360Manager.TakePicture();
            // A null result means no picture was taken, and the page stays as it is with the photo
            // still cleared.
            if (photo == null) return;
            Photo360PreviewPage previewPage = new Photo360PreviewPage(photo360Manager, photo, item);
            previewPage.ConfirmClicked += Preview360PageConfirmClicked;
            // Popped removes both subscriptions, so a closed preview page no longer points back to
            // this page.
            previewPage.Popped += Preview360PagePopped;
            await Navigation.PushModalAsyncFixed(previewPage);
        }

        private byte[] ConvertImageUrlToByteStream(string url)
        {
            string imagePath = url;
            if (DependencyServiceFactory.FileSystem.FileExists(imagePath))
            {
                // Interned strings with equal contents are one object, so every lock on the same
                // path here shares a single lock object; a missing file returns null.
                lock (string.Intern(imagePath))
                {
                    return DependencyServiceFactory.FileSystem.ReadAllBytes(imagePath);
                }
            }
            else
            {
                return null;
            }
        }

        private async void Preview360PageConfirmClicked(object sender, Photo360PreviewPageResult result)
        {
            // The bytes are read from the preview's file before the preview is popped.
            var imagebytes = ConvertImageUrlToByteStream(result.Photo.ImageFilePath);

            await Navigation.PopModalAsyncFixed();
            this.PictureTakenHandler(this, imagebytes);
        }

        private void Preview360PagePopped(object sender, EventArgs e)
        {
            var previewPage = (Photo360PreviewPage)sender;
            previewPage.ConfirmClicked -= Preview360PageConfirmClicked;
            previewPage.Popped -= Preview360PagePopped;
        }

        private void PictureTakenHandler(object sender, byte[] e)
        {
            this.ViewModel.SelectPicture(e);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only a 3D photo is loaded as a texture; a flat photo is only handed to the view
                // model.
                if (this.ViewModel.Is3D)
                {
                    this.SphericalView.SetTexture(new MemoryStream(e), new List<string> { "photo" });
                }
                this.SetSphericalViewVisibility(true);
                this.SphericalView.RequestRefresh(true);
                ForceLayout();
            });
        }

        private async void RemoveImageHandler(object sender, EventArgs e)
        {
            // DisplayAlert returns true only when the user picks the accept button, "Remove".
            if (await DisplayAlert(L.T("Remove photo?"), L.T("Are you sure you wish to remove the photo?"), L.T("Remove"), L.T("Cancel")))
            {
                this.SetSphericalViewVisibility(false);
                this.ViewModel.RemovePicture();
            }
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            // Validate
            if ((!this.ValidateForm()))
            {
                await DisplayAlert(
                    L.T("Image registration not complete!"),
                    L.T("An image registration must have a name and a photo."),
                    L.T("OK"));
                return;
            }

            // The 3D path tells the user about the external camera's network, then sends anyway
            // once they press OK.
            if (this.ViewModel.Is3D)
            {
                await DisplayAlert(
                    L.T("To send the registration, your mobile must have internet access."),
                    L.T("Since you have been connected to an external camera, the registration will not be sent to the system until your mobile have switched to another WiFi or mobile data."),
                    L.T("OK"));
            }
            // Send runs on a worker thread and is awaited, so the view is disposed and the page
            // popped only after the action is queued.
            await Task.Factory.StartNew(this.Send);

            this.SphericalView?.Dispose();
            await Navigation.PopModalAsyncFixed();
        }
        public void Send()
        {
            // Send is public, so it checks the form again and queues nothing if the check fails.
            if (!this.ValidateForm())
            {
                return;
            }
            var imageRegAction = new ImageRegistrationAction(this.ViewModel.ImgReg);
            // The action is added to the shared outbox first, then Fire is called on that outbox.
            Outbox<ImageRegistrationAction>.Instance.AddAction(imageRegAction);
            Outbox<ImageRegistrationAction>.Instance.Fire(false);
        }

        private bool ValidateForm()
        {
            // Valid needs a non-empty name and a photo with at least one byte; for example, name
            // "A" with a zero-length photo returns false.
            if (!String.IsNullOrEmpty(this.ViewModel.ImgReg.Name) && this.ViewModel.ImgReg.Photo != null && this.ViewModel.ImgReg.Photo.Length != 0)
            {
                return true;
            }

            return false;
        }
    }
}
