/*
 * Connects an EditableImage element to its native editing view. Five element events (delete shape,
 * save photos, save changes, save to album, save signature cropped) call into the control. Two
 * control events (photos saved, photo edited) report back to the element. The edit mode is applied
 * when the control is created, and afterwards only edit-mode and Photo property changes are
 * forwarded. Detach removes all seven subscriptions and runs before each new element and on
 * dispose.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Common.Controls;
using Common.Droid.Controls;

namespace Common.Droid.CustomRenderers
{
    public class EditableImageRenderer : ViewRenderer<EditableImage, EditableImage_Android>
    {
        /// <summary>
        /// Makes Dispose run its cleanup once.
        /// </summary>
        private bool IsDisposed;
        private EditableImage_Android CurrentControl;
        private EditableImage CurrentElement;

        public EditableImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<EditableImage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Detach();
            }
            if (e.NewElement != null)
            {
                // Runs against the stored previous element, before CurrentElement is replaced.
                Detach();
                CurrentElement = e.NewElement;

                if (Control == null)
                {
                    CurrentControl = new EditableImage_Android(Context, CurrentElement); 
                    SetNativeControl(CurrentControl);
                    // The initial mode is set only at creation; later mode changes arrive through
                    // OnElementPropertyChanged.
                    CurrentControl.SetEditMode(CurrentElement.CurrentEditingMode);
                }

                // Every += below has a matching -= in Detach; a missing one would keep an old
                // element wired to the control.
                CurrentElement.DeleteShape += CurrentControl.OnDeleteShape;
                CurrentElement.SavePhotos += CurrentControl.OnSavePhotos;
                CurrentElement.SaveChanges += CurrentControl.OnSaveChanges;
                CurrentElement.SaveToAlbum += CurrentControl.OnSaveToAlbum;
                CurrentElement.SaveSignatureCropped += CurrentControl.OnSaveSignatureCropped;
                CurrentControl.PhotosSaved += CurrentElement.OnPhotosSaved;
                CurrentControl.PhotoEdited += CurrentElement.OnPhotoEdited;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == EditableImage.CurrentEditingModeProperty.PropertyName)
            {
                // Only these two properties are pushed to the native view; other property changes
                // are left to the base renderer.
                Control.SetEditMode(Element.CurrentEditingMode);
            }else if(e.PropertyName == EditableImage.PhotoProperty.PropertyName)
            {
                Control.SetPhoto(Element.Photo);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            if (disposing)
            {
                Detach();
            }

            base.Dispose(disposing);
        }

        private void Detach()
        {
            // Before the first element arrives, both fields are null, so this does nothing.
            if (CurrentControl != null && CurrentElement != null)
            {
                CurrentControl.PhotosSaved -= CurrentElement.OnPhotosSaved;
                CurrentControl.PhotoEdited -= CurrentElement.OnPhotoEdited;
                CurrentElement.DeleteShape -= CurrentControl.OnDeleteShape;
                CurrentElement.SavePhotos -= CurrentControl.OnSavePhotos;
                CurrentElement.SaveChanges -= CurrentControl.OnSaveChanges;
                CurrentElement.SaveToAlbum -= CurrentControl.OnSaveToAlbum;
                CurrentElement.SaveSignatureCropped -= CurrentControl.OnSaveSignatureCropped;
            }
        }
    }
}
