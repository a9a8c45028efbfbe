/*
 * Form entry holding a collection of document files, shown as a horizontal row of thumbnails above
 * an Add photo button. Adding goes through the platform photo picker and appends the picked photos
 * on the main thread. A long press asks before removing a photo. A click opens an edit page
 * modally, and its result replaces the photo at its current index. The thumbnail row is rebuilt
 * whenever Value is replaced or the current collection changes, but only after CreateCell has
 * built it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;

namespace Common.Controls.Form.Entries
{
    public class PhotoFormEntry : FormEntry<ObservableCollection<DocumentFile>>
    {
        /// <summary>
        /// Used to show the remove dialog and to push the edit page.
        /// </summary>
        readonly Page Page;
        /// <summary>
        /// Null until CreateCell runs; until then ShowThumbnails returns without doing anything.
        /// </summary>
        StackLayout thumbnails;

        public PhotoFormEntry(Page page, object viewModel, string valuePropertyName, string visiblePropertyName = null)
            : base(viewModel, valuePropertyName, visiblePropertyName)
        {
            Page = page;
            // The edit callback finds the original photo by IndexOf when editing finishes and
            // writes the edited file into that slot, which raises CollectionChanged and redraws
            // the row.
            PhotoClicked = photo => Page.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(new EditPhotoPage(photo, edited => Value[Value.IndexOf(photo)] = edited)));
        }

        /// <summary>
        /// Assigning it replaces the default set in the constructor.
        /// </summary>
        public Action<DocumentFile> PhotoClicked { get; set; }

        /// <summary>
        /// Removes only if the user picks Remove; with a null Value, nothing is removed even after
        /// confirming.
        /// </summary>
        public async Task Image_LongPressed(DocumentFile photo)
        {
            if (await Page.DisplayAlert(L.T("Remove photo"), L.T("Do you want to remove the photo?"), L.T("Remove"), L.T("Cancel")))
                Value?.Remove(photo);
        }

        public void AddPhotos()
        {
            // Additions run on the main thread; each one raises CollectionChanged, which rebuilds
            // the thumbnail views.
            DependencyServiceFactory.PhotoUtil.ShowPhotoPicker(photos => Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var photo in photos)
                    Value?.Add(DocumentFile.FromPhotoFile(photo));
            }));
        }

        protected override void OnValueChanged(ObservableCollection<DocumentFile> value)
        {
            // Only the new collection is subscribed here; the sender check in the handler filters
            // events from earlier ones.
            if (value != null)
                value.CollectionChanged += Photos_CollectionChanged;
            ShowThumbnails();
            base.OnValueChanged(value);
        }

        void Photos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores events from any collection that is no longer Value, since earlier
            // collections keep their subscription.
            if (sender == Value)
                ShowThumbnails();
        }

        void ShowThumbnails()
        {
            if (thumbnails == null)
                return;
            // Rebuilds the whole row on every change; a null Value yields an empty row.
            thumbnails.Children.Clear();
            foreach (var photo in Value ?? Enumerable.Empty<DocumentFile>())
                thumbnails.Children.Add(new Thumbnail(this, photo));
        }

        protected override Cell CreateCell()
        {
            // Each call makes a new row and points thumbnails at it; the base Cell property caches
            // the cell, so this normally runs once.
            thumbnails = new StackLayout { Orientation = StackOrientation.Horizontal };
            ShowThumbnails();
            var add = new Button { Text = L.T("Add photo") };
            add.Clicked += (sender, e) => AddPhotos();
            return new ViewCell { View = new StackLayout { Children = { thumbnails, add } } };
        }

        // A photo of the entry, drawn by the platform's photo view: a tap shows the photo, a long press offers to remove it.
        public class Thumbnail : View
        {
            public Thumbnail(PhotoFormEntry entry, DocumentFile photo)
            {
                Entry = entry;
                Photo = photo;
            }

            public PhotoFormEntry Entry { get; }

            public DocumentFile Photo { get; }
        }
    }
}
