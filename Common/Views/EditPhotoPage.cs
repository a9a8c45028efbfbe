/*
 * A page for marking up one photo. It wraps the given DocumentFile in a PhotoFile for an
 * EditableImage, with fresh temporary paths for the edited image (keeping the source's extension)
 * and for a JPEG thumbnail, and it carries the caption over. A segmented control switches between
 * every EditMode, a button deletes the current mark, and Save asks the image to save before the
 * page pops itself off the modal stack. The caller's callback receives the result as a
 * DocumentFile whenever the image raises PhotoEdited.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;

namespace Common.Views
{
    public class EditPhotoPage : ContentPage
    {
        public EditPhotoPage(DocumentFile photo, Action<DocumentFile> photoEdited)
        {
            Title = L.T("Edit photo");

            var image = new EditableImage
            {
                AutomationId = "Photo",
                VerticalOptions = LayoutOptions.FillAndExpand,
                Photo = new PhotoFile
                {
                    OriginalPath = photo.FilePath,
                    EditedImagePathTemp = DocumentFileUtilities.GetTemporaryDocumentFilePath(Path.GetExtension(photo.FilePath)),
                    ThumbnailImagePathTemp = DocumentFileUtilities.GetTemporaryDocumentFilePath(".jpg"),
                    Caption = photo.Caption
                }
            };
            // The callback is driven by the image's event, not by the Save command. It fires each
            // time the image reports an edit.
            image.PhotoEdited += (sender, edited) => photoEdited(DocumentFile.FromPhotoFile(edited));

            // Option IDs are the enum names, so the initial selection and Enum.Parse below both
            // map between option and mode through ToString.
            var modes = new SegmentedControl { SelectedOptionID = image.CurrentEditingMode.ToString() };
            foreach (EditMode mode in Enum.GetValues(typeof(EditMode)))
                modes.Children.Add(new SegmentedControlOption(mode.ToString()) { Text = L.T(mode.ToString()) });
            modes.ValueChanged += (sender, e) => image.CurrentEditingMode = (EditMode)Enum.Parse(typeof(EditMode), modes.SelectedOptionID);

            var delete = new Button { Text = L.T("Delete mark") };
            delete.Clicked += (sender, e) => image.SendDeleteShape();

            Content = new StackLayout { Children = { image, modes, delete } };

            ToolbarItems.Add(new ToolbarItem
            {
                Text = L.T("Save"),
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async () =>
                {
                    // The save request goes to the image first, and the page is then popped from
                    // the modal stack, so it has to have been pushed modally.
                    image.SendSaveChanges();
                    await Navigation.PopModalAsyncFixed();
                })
            });
        }
    }
}
