/*
 * A full-screen image viewer over a list of GalleryItems. The image shows the URL of the view
 * model's current item, a left swipe moves forward and a right swipe moves back, and the page
 * title follows the current item's title. The start item is the one whose URL equals currentImage,
 * or the first item when none matches. The Close or Back toolbar item only raises Closed, leaving
 * navigation to the caller. Extra toolbar items get this page as their command parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Utilities;

namespace Common.Views
{
    public class GalleryPage : ContentPage
    {
        readonly GalleryViewModel ViewModel;

        public GalleryPage(string currentImage, List<GalleryItem> items, List<ToolbarItem> toolbarItems = null, PageStyle pageStyle = PageStyle.CloseToLeft, CloseStyle closeStyle = CloseStyle.XToLeft)
        {
            // With an empty list both lookups give null, so no image shows and the title is null.
            ViewModel = new GalleryViewModel(items, items.FirstOrDefault(x => x.Url == currentImage) ?? items.FirstOrDefault());
            BindingContext = ViewModel;
            this.SetBinding(TitleProperty, nameof(GalleryViewModel.PageTitle));

            var image = new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };
            // The binding path reaches into the current item. Replacing CurrentItem therefore
            // changes the picture without the page doing anything.
            image.SetBinding(Image.SourceProperty, nameof(GalleryViewModel.CurrentItem) + "." + nameof(GalleryItem.Url));
            var next = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            next.Swiped += (sender, e) => ViewModel.Move(1);
            var previous = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            previous.Swiped += (sender, e) => ViewModel.Move(-1);
            image.GestureRecognizers.Add(next);
            image.GestureRecognizers.Add(previous);
            Content = image;

            ToolbarItems.Add(new ToolbarItem
            {
                Text = closeStyle == CloseStyle.XToLeft ? L.T("Close") : L.T("Back"),
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() => Closed?.Invoke(this, EventArgs.Empty))
            });
            foreach (var item in toolbarItems ?? Enumerable.Empty<ToolbarItem>())
            {
                item.CommandParameter = this;
                ToolbarItems.Add(item);
            }
            // The system back button appears only for a pushed page with the BackToRight style.
            // Every other combination relies on the toolbar item.
            NavigationPage.SetHasBackButton(this, pageStyle == PageStyle.Push && closeStyle == CloseStyle.BackToRight);
        }

        public event EventHandler Closed;

        /// <summary>
        /// Null when the list was empty.
        /// </summary>
        public string CurrentImage => ViewModel.CurrentItem?.Url;
    }
}
