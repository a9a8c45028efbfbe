/*
 * Xamarin.Forms view that carries a photo and the drawing settings (mode, stroke color, stroke
 * width) as bindable properties, and talks to its listeners through events. Request events such as
 * DeleteShape and SaveChanges are raised by the Send methods for a listener to act on. Result
 * events, PhotosSaved and PhotoEdited, are raised by the On methods, which a listener calls with
 * its outcome. Both kinds are raised with this view as sender, whatever sender was passed in.
 */
using System;
using Xamarin.Forms;
using Common.Models;

namespace Common.Controls
{
    public class EditableImage : View
    {
        public static readonly BindableProperty PhotoProperty = BindableProperty.Create(nameof(Photo), typeof(PhotoFile), typeof(EditableImage), null);
        /// <summary>
        /// Starts in Redact mode unless a binding or setter changes it.
        /// </summary>
        public static readonly BindableProperty CurrentEditingModeProperty = BindableProperty.Create(nameof(CurrentEditingMode), typeof(EditMode), typeof(EditableImage), EditMode.Redact);
        /// <summary>
        /// Strokes default to red and to a width of 4.
        /// </summary>
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(EditableImage), Color.Red);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(EditableImage), 4f);

        public event EventHandler DeleteShape;
        public event EventHandler SavePhotos;
        public event EventHandler SaveChanges;
        public event EventHandler SaveToAlbum;
        public event EventHandler SaveSignatureCropped;

        public event EventHandler PhotosSaved;
        public event EventHandler<PhotoFile> PhotoEdited;

        public PhotoFile Photo
        {
            get => (PhotoFile)GetValue(PhotoProperty);
            set => SetValue(PhotoProperty, value);
        }

        public EditMode CurrentEditingMode
        {
            get => (EditMode)GetValue(CurrentEditingModeProperty);
            set => SetValue(CurrentEditingModeProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        /// <summary>
        /// Signature fits an EventHandler, so it can be attached directly to another object's
        /// event; it re-raises PhotosSaved with this view as sender.
        /// </summary>
        public void OnPhotosSaved(object sender, EventArgs e)
        {
            PhotosSaved?.Invoke(this, e);
        }

        /// <summary>
        /// Passes the edited photo on unchanged; only the sender is replaced by this view.
        /// </summary>
        public void OnPhotoEdited(object sender, PhotoFile photo)
        {
            PhotoEdited?.Invoke(this, photo);
        }

        /// <summary>
        /// Raising with no subscribers does nothing, thanks to the null-conditional call.
        /// </summary>
        public void SendDeleteShape()
        {
            DeleteShape?.Invoke(this, EventArgs.Empty);
        }

        public void SendSaveChanges()
        {
            SaveChanges?.Invoke(this, EventArgs.Empty);
        }
    }
}
