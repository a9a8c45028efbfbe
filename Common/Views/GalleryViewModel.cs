/*
 * Holds the gallery list and its current item. Setting CurrentItem notifies bindings and copies
 * the item's title into PageTitle. Move steps by an offset.
 */
using System.Collections.Generic;
using Common.ViewModels;

namespace Common.Views
{
    public class GalleryViewModel : ViewModelBase
    {
        GalleryItem currentItem;

        public GalleryViewModel(List<GalleryItem> items, GalleryItem currentItem)
        {
            Items = items;
            CurrentItem = currentItem;
        }

        public List<GalleryItem> Items { get; }

        public GalleryItem CurrentItem
        {
            get => currentItem;
            set
            {
                if (currentItem == value)
                    return;
                currentItem = value;
                OnPropertyChanged();
                PageTitle = currentItem?.Title;
            }
        }

        public void Move(int offset)
        {
            // Steps that land outside the list do nothing. With three items and the current one at
            // index 2, Move(1) computes 3 and nothing changes. If the current item is not in the
            // list, IndexOf gives -1, so Move(1) selects the first item.
            var index = Items.IndexOf(CurrentItem) + offset;
            if (index >= 0 && index < Items.Count)
                CurrentItem = Items[index];
        }
    }
}
