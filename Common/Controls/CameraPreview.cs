/*
 * A view that only relays. ToggleFlash and TakePhoto raise events for whatever handles them.
 * OnPhotoSaved has the shape of an EventHandler<PhotoFile> and forwards a saved photo to
 * PhotoTaken with the preview as sender. With no subscriber, each call does nothing.
 */
using System;
using Xamarin.Forms;
using Common.Models;

namespace Common.Controls
{
    public class CameraPreview : View
    {
        public event EventHandler FlashOnOffHandler;
        public event EventHandler TakePhotoHandler;

        public event EventHandler<PhotoFile> PhotoTaken;

        public void ToggleFlash()
        {
            FlashOnOffHandler?.Invoke(this, EventArgs.Empty);
        }

        public void TakePhoto()
        {
            TakePhotoHandler?.Invoke(this, EventArgs.Empty);
        }

        public void OnPhotoSaved(object sender, PhotoFile photo)
        {
            PhotoTaken?.Invoke(this, photo);
        }
    }
}
